// Stands in for the approval server's store: the users and reports it starts with, read from a
// seed file, and changed in memory while it runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using TalteLor.Approval.Xml;

namespace ApprovalServer
{
    public class User
    {
        public int ID { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// Not checked for an AD account, which signs in through AD.
        /// </summary>
        public string Password { get; set; }
        public string Name { get; set; }
        public bool IsADUser { get; set; }
        public bool IsApprover { get; set; }
        public bool Deactivated { get; set; }
        public bool TrialEnded { get; set; }
        public Settings Settings { get; set; }
    }

    public class SeedReport
    {
        /// <summary>
        /// Email of the approver the report waits for.
        /// </summary>
        public string Approver { get; set; }
        /// <summary>
        /// Null while the report waits; Approved or Rejected once acted on.
        /// </summary>
        public TripReportActionType? State { get; set; }
        public TripReport Report { get; set; }
    }

    public class Seed
    {
        public List<User> Users { get; set; }
        public List<SeedReport> Reports { get; set; }
        /// <summary>
        /// Route points by the trip's UniqueID.
        /// </summary>
        public Dictionary<Guid, List<TripCoordinate>> Coordinates { get; set; }

        public static Seed Load(string path)
        {
            var options = new JsonSerializerOptions();
            options.Converters.Add(new JsonStringEnumConverter());
            options.Converters.Add(new TicksConverter());
            return JsonSerializer.Deserialize<Seed>(File.ReadAllText(path), options);
        }
    }

    /// <summary>
    /// Lets the seed write the *Ticks fields as dates ("2026-03-03T08:05:00"); a number is read as
    /// ticks.
    /// </summary>
    public class TicksConverter : JsonConverter<long>
    {
        public override long Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType == JsonTokenType.String)
                return reader.GetDateTime().Ticks;
            return reader.GetInt64();
        }

        public override void Write(Utf8JsonWriter writer, long value, JsonSerializerOptions options)
        {
            writer.WriteNumberValue(value);
        }
    }
}
