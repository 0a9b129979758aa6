/*
 * Hosts the app in the test process instead of a child process. `InProcessApp` gives it its own
 * HOME, starts the main thread, sets the invariant culture, launches the app assembly and waits
 * for the launch to settle. The xUnit collection shares one `InProcessApp` across all `RulesTests`
 * and runs them one after another. Each test that touches app state does so inside
 * `AndroidPhone.Run`, after logging in a local user with `LogInLocally`. The tests check error
 * messages, how `HandleXml` stores replies, report totals and formatting, and push notification
 * rules.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using MileageBook.Approval.Forms.Connection;
using MileageBook.Approval.Forms.Data;
using MileageBookApprovalApp;
using Xunit;
using X = TalteLor.Approval.Xml;

namespace MileageBookApproval.Tests
{
    /// <summary>
    /// The app joined in this process as the phone program joins it: its own HOME, the main
    /// thread, then the [Application] class and the launcher activity.
    /// </summary>
    public sealed class InProcessApp
    {
        /// <summary>
        /// One temp HOME per fixture, and so one per test collection.
        /// </summary>
        public string Home { get; } = Directory.CreateTempSubdirectory("inprocess-").FullName;

        public InProcessApp()
        {
            // `Documents` must exist before launch, because the app's SQLite file is created
            // there.
            Directory.CreateDirectory(Path.Combine(Home, "Documents"));
            // Environment variables are process-wide, so this HOME applies to everything in the
            // test process from here on.
            Environment.SetEnvironmentVariable("HOME", Home);
            AndroidPhone.Start();
            // Runs on the main thread, so app formatting does not depend on the machine's culture.
            // The later `12.4 km` and `7.50` checks depend on this.
            AndroidPhone.Run(() => CultureInfo.CurrentCulture = CultureInfo.InvariantCulture);
            AndroidPhone.Launch(typeof(App).Assembly);
            // Waits up to 10 seconds for the work queued by the launch to finish before any test
            // runs.
            AndroidPhone.RunUntilIdle(TimeSpan.FromSeconds(10));
        }
    }

    /// <summary>
    /// With this definition, xUnit creates `InProcessApp` once and passes it to the classes marked
    /// `[Collection("InProcess")]`.
    /// </summary>
    [CollectionDefinition("InProcess")]
    public class InProcessCollection : ICollectionFixture<InProcessApp> { }

    [Collection("InProcess")]
    public class RulesTests
    {
        [Fact]
        public void EachResultErrorCodeGivesItsOwnMessageFromTheStrings()
        {
            // Loads the resource strings copied next to the test output, keyed by their `name`
            // attribute. A duplicate name would make `ToDictionary` throw.
            var strings = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Android", "Resources", "values", "strings.xml"))
                .Root.Elements("string").ToDictionary(e => (string)e.Attribute("name"), e => e.Value);
            // Covers every enum value. For example, `LoginUserPasswordIncorrect` must give the
            // text of the `ErrorLoginUserPasswordIncorrect` entry.
            var messages = Enum.GetValues<X.ResultErrorCode>().Select(code => (code, text: ConnectionManager.FromResultErrorCode(code))).ToList();
            foreach (var (code, text) in messages)
                Assert.Equal(strings["Error" + code], text);
            // As many distinct texts as codes means no two codes share a message.
            Assert.Equal(messages.Count, messages.Select(m => m.text).Distinct().Count());
            Assert.Equal("The password is incorrect.", ConnectionManager.FromResultErrorCode(X.ResultErrorCode.LoginUserPasswordIncorrect));
        }

        [Fact]
        public void HandleXmlReplacesReportsOnLoginMergesOnRejectTripAndStoresNothingFromAFailedReply()
        {
            AndroidPhone.Run(() =>
            {
                LogInLocally("handle@example.test");
                var data = App.DataContext;
                // A login reply stores the reports it carries, here 1 and 2.
                Assert.True(data.HandleXml(Reply(XReport(1), XReport(2)), "ApprovalLogin"));
                var updated = XReport(2);
                updated.UserName = "Renamed";
                // A reject-trip reply merges: report 2 is overwritten, 3 is added, and 1 stays,
                // giving {1, 2, 3}.
                Assert.True(data.HandleXml(Reply(updated, XReport(3)), "ApprovalRejectTrip"));
                Assert.Equal(new long[] { 1, 2, 3 }, StoredReportIDs());
                Assert.Equal("Renamed", TripReport.GetTripReportFromReportID(2).UserName);

                // A second login reply replaces everything, so only report 3 remains.
                Assert.True(data.HandleXml(Reply(XReport(3)), "ApprovalLogin"));
                Assert.Equal(new long[] { 3 }, StoredReportIDs());
                // After an approve reply carrying report 4, report 3 is still stored. Only that is
                // checked, not whether 4 was added.
                Assert.True(data.HandleXml(Reply(XReport(4)), "ApprovalApprove"));
                Assert.Contains(3L, StoredReportIDs());

                // A coordinates reply stores the trip's points, read back here by latitude in
                // sort-key order, and also stores its settings (miles).
                var trip = Guid.NewGuid();
                var coordinates = Reply();
                coordinates.Settings = new X.Settings { UseDecimals = true, Unit = X.DistanceUnit.Miles };
                coordinates.CoordinateSet = new X.TripCoordinateSet { TripID = trip, Coordinates = new() { new X.TripCoordinate { Latitude = 55.6, SortKey = 1 }, new X.TripCoordinate { Latitude = 55.7, SortKey = 2 } } };
                Assert.True(data.HandleXml(coordinates, "ApprovalGetTripCoordinates"));
                Assert.Equal(new[] { 55.6, 55.7 }, TripCoordinate.GetTripCoordinates(trip).Select(c => c.Latitude));

                // A failed reply carrying a report and KM settings, and a null reply, both return
                // false and store nothing.
                var failed = Reply(XReport(5));
                failed.Result = new X.Result { Success = false, ErrorCode = X.ResultErrorCode.InternalServerError };
                failed.Settings = new X.Settings { Unit = X.DistanceUnit.KM };
                Assert.False(data.HandleXml(failed, "ApprovalLogin"));
                Assert.False(data.HandleXml(null, "ApprovalLogin"));
                Assert.Equal(new long[] { 3 }, StoredReportIDs());
                // The unit is still the miles set by the coordinates reply, because the failed
                // reply's KM was not saved.
                Assert.Equal(Settings.DistanceUnit.Miles, Settings.GetSettings(App.AppStorage.CurrentUserID).Unit);
            });
        }

        [Fact]
        public void ReportCountsTripsAndRejectionsAndFormatsItsDistanceBySettings()
        {
            AndroidPhone.Run(() =>
            {
                // Report 11 gets four trips, two with each `CreatedBy` value. Report 12 gets one
                // trip plus a reject-history entry, and report 13 gets one trip.
                LogInLocally("report@example.test");
                var reply = Reply(XReport(11, XTrip(101, 0), XTrip(102, 0), XTrip(103, 1), XTrip(104, 1)), XReport(12, XTrip(105, 0)), XReport(13, XTrip(106, 1)));
                reply.Reports[0].TotalDistance = 12.35m;
                reply.Reports[0].TotalAmount = 7.5m;
                // This history entry names an `OriginalReportID` other than report 12 itself. That
                // later yields the text about trips rejected before.
                reply.Reports[1].TripRejectHistoryItems = new() { new X.TripRejectHistory { TripID = 105, ReportID = 12, OriginalReportID = 9, Reason = "earlier" } };
                reply.Settings = new X.Settings { UseDecimals = true, Unit = X.DistanceUnit.KM };
                App.DataContext.HandleXml(reply, "ApprovalLogin");
                // The approver rejects one trip here, as the reject page stores it.
                TripRejectHistory.UpdateOrCreate(103, 11, "wrong");

                var report = TripReport.GetTripReportFromReportID(11);
                // After trip 103 is rejected locally, 3 trips are counted and 1 rejected. The
                // split by `CreatedBy` stays 2 and 2, because it still counts the rejected trip.
                Assert.Equal(("3", "1", "2", "2"), (report.TotalTripsString, report.TotalRejectedTripsString, report.TotalAuto, report.TotalManuall));
                Assert.True(report.IconVisibleRejected && report.ShowRejectHistory);
                Assert.Equal("This report has rejected trips", report.RejectHistoryText);
                // With decimals on, 12.35 km is shown as `12.4 km`, and 7.5 as `7.50`.
                Assert.Equal(("12.4 km", "7.50"), (report.TotalDistanceString, report.TotalAmountString));

                var earlier = TripReport.GetTripReportFromReportID(12);
                Assert.Equal(("0", "1"), (earlier.TotalTripsString, earlier.TotalRejectedTripsString));
                Assert.Equal("This report has trips that were rejected before", earlier.RejectHistoryText);

                var clean = TripReport.GetTripReportFromReportID(13);
                Assert.False(clean.IconVisibleRejected || clean.ShowRejectHistory);

                // The report reads the live settings. Without decimals and in miles, the same
                // 12.35 becomes `12 miles`: the number is rounded and relabelled, not converted.
                App.Settings.UseDecimals = false;
                App.Settings.Unit = Settings.DistanceUnit.Miles;
                Assert.Equal("12 miles", report.TotalDistanceString);
            });
        }

        [Fact]
        public void OnlyNonReminderPushMessagesShowInTheApp()
        {
            // Only the new-report message type is shown in the app. Reminder types, an empty
            // string and null are not.
            Assert.True(MileageBook.Approval.Forms.Utilities.NotificationManager.ShowNotificationInApp("NotificationNewReport"));
            Assert.False(MileageBook.Approval.Forms.Utilities.NotificationManager.ShowNotificationInApp("NotificationReminderOneReport"));
            Assert.False(MileageBook.Approval.Forms.Utilities.NotificationManager.ShowNotificationInApp("NotificationReminderMultipleReport"));
            Assert.False(MileageBook.Approval.Forms.Utilities.NotificationManager.ShowNotificationInApp(""));
            Assert.False(MileageBook.Approval.Forms.Utilities.NotificationManager.ShowNotificationInApp(null));
        }

        [Fact]
        public void PushRegistrationAtLoginTagsTheUsersEmailAndAll()
        {
            AndroidPhone.Run(() =>
            {
                // The email contains a space, and the expected tag has it removed.
                LogInLocally("erik employee@example.test");
                MileageBook.Approval.Forms.Utilities.NotificationManager.RegisterForNotifications();
            });
            // Registration finishes through work queued on the main thread, so the tags are read
            // only after it goes idle.
            AndroidPhone.RunUntilIdle(TimeSpan.FromSeconds(10));
            Assert.Equal(new[] { "erikemployee@example.test", "all" }, AndroidPhone.HubRegistration.Tags);
        }

        static void LogInLocally(string email)
        {
            // Creates and stores a user, then logs in without contacting the server. This sets the
            // current user whose settings the tests read.
            var user = new User { EmailAddress = email, Password = "pw" };
            user.Insert();
            new ConnectionManager().AutoLogin(user);
        }

        static long[] StoredReportIDs() => TripReport.GetAllTripReports().Select(r => r.ReportID).OrderBy(id => id).ToArray();

        /// <summary>
        /// Builds a successful reply with the given reports. An empty argument list gives an empty
        /// report list.
        /// </summary>
        static X.ApprovalResultXml Reply(params X.TripReport[] reports) =>
            new X.ApprovalResultXml { Result = new X.Result { Success = true }, Reports = reports.ToList() };

        static X.TripReport XReport(int id, params X.Trip[] trips) => new X.TripReport { ID = id, UserName = "Erik Employee", Trips = trips.ToList() };

        /// <summary>
        /// Each trip gets a new `UniqueID`, so trips never collide across reports.
        /// </summary>
        static X.Trip XTrip(int id, int createdBy) => new X.Trip { TripID = id, UniqueID = Guid.NewGuid(), CreatedBy = createdBy };
    }
}
