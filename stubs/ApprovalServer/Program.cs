// Stands in for the approval server: serves the approval protocol over HTTP on 127.0.0.1. Each
// call POSTs an ApprovalXml to /<API name> and gets an ApprovalResultXml back; the users and
// reports come from a seed file and the server rules are applied to them while it runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using TalteLor.Approval.Xml;

namespace ApprovalServer
{
    public static class Program
    {
        static readonly string[] ApiNames =
        {
            "ApprovalLogin", "ApprovalLoginType", "ApprovalApprove", "ApprovalReject",
            "ApprovalRejectTrip", "ApprovalRejectTripCancelled", "ApprovalGetTripCoordinates"
        };

        static Seed seed;

        /// <summary>
        /// Usage: ApprovalServer &lt;port&gt; [seed file]. Runs until killed.
        /// </summary>
        public static void Main(string[] args)
        {
            int port = int.Parse(args[0]);
            seed = Seed.Load(args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "seed.json"));

            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("listening on http://127.0.0.1:" + port);
            Console.Out.Flush();

            // One request at a time, so the state needs no lock.
            while (true)
            {
                Serve(listener.GetContext());
            }
        }

        static void Serve(HttpListenerContext context)
        {
            string apiName = context.Request.Url.AbsolutePath.Trim('/');
            string body = null;

            if (!ApiNames.Contains(apiName))
            {
                context.Response.StatusCode = 404;
            }
            else
            {
                ApprovalXml request = null;
                try
                {
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                        request = ApprovalXml.ParseXML(reader.ReadToEnd());
                }
                catch (XmlException) { }
                catch (InvalidOperationException) { }

                if (request == null || request.LoginInfo == null)
                    context.Response.StatusCode = 400;
                else
                    body = Handle(apiName, request).ToXML();
            }

            if (body != null)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            context.Response.Close();
        }

        static ApprovalResultXml Handle(string apiName, ApprovalXml request)
        {
            var reply = new ApprovalResultXml { Result = new Result { Success = true, ErrorCode = ResultErrorCode.None } };
            User user = seed.Users.FirstOrDefault(u => string.Equals(u.Email, request.LoginInfo.Email, StringComparison.OrdinalIgnoreCase));

            if (apiName == "ApprovalLoginType")
            {
                reply.LoginType = new LoginType { IsADUser = user != null && user.IsADUser };
                return user == null ? Fail(reply, ResultErrorCode.LoginUserDoesNotExists) : reply;
            }

            ResultErrorCode code = CheckUser(user, request.LoginInfo);
            if (code != ResultErrorCode.None)
                return Fail(reply, code);

            SeedReport report;
            switch (apiName)
            {
                case "ApprovalLogin":
                    reply.Settings = user.Settings;
                    reply.LoginType = new LoginType { IsADUser = user.IsADUser };
                    reply.Reports = seed.Reports.Where(r => r.Approver == user.Email && r.State == null).Select(r => r.Report).ToList();
                    break;

                case "ApprovalApprove":
                case "ApprovalReject":
                    report = FindReport(user, request.TripReportAction?.ReportID ?? 0, out code);
                    if (code != ResultErrorCode.None)
                        return Fail(reply, code);
                    report.State = apiName == "ApprovalApprove" ? TripReportActionType.Approved : TripReportActionType.Rejected;
                    break;

                case "ApprovalRejectTrip":
                case "ApprovalRejectTripCancelled":
                    var action = request.TripReportTripAction;
                    report = FindReport(user, action?.ReportID ?? 0, out code);
                    if (code == ResultErrorCode.None && !report.Report.Trips.Any(t => t.TripID == action.TripID))
                        code = ResultErrorCode.ReportDoesNotExists;
                    if (code != ResultErrorCode.None)
                        return Fail(reply, code);

                    // Rejecting again replaces the trip's rejection in this report; cancelling
                    // removes it. A rejection from an earlier report (a non-zero OriginalReportID,
                    // the report it was rejected in) stays.
                    var history = report.Report.TripRejectHistoryItems ??= new List<TripRejectHistory>();
                    history.RemoveAll(h => h.TripID == action.TripID && h.OriginalReportID == 0);
                    if (apiName == "ApprovalRejectTrip")
                    {
                        history.Add(new TripRejectHistory
                        {
                            TripID = action.TripID,
                            ReportID = action.ReportID,
                            OriginalReportID = 0,
                            RejectDateTime = action.RejectDateTime,
                            Reason = action.RejectComment,
                            RejectedByName = user.Name
                        });
                    }
                    reply.Reports = new List<TripReport> { report.Report };
                    break;

                case "ApprovalGetTripCoordinates":
                    Guid uniqueID = request.TripIdentifier?.UniqueID ?? Guid.Empty;
                    reply.CoordinateSet = new TripCoordinateSet
                    {
                        TripID = uniqueID,
                        Coordinates = seed.Coordinates.GetValueOrDefault(uniqueID) ?? new List<TripCoordinate>()
                    };
                    break;
            }
            return reply;
        }

        /// <summary>
        /// The login rules, in the server's order.
        /// </summary>
        static ResultErrorCode CheckUser(User user, LoginInfo login)
        {
            if (user == null)
                return ResultErrorCode.LoginUserDoesNotExists;
            if (!user.IsADUser && user.Password != login.Password)
                return ResultErrorCode.LoginUserPasswordIncorrect;
            if (user.Deactivated)
                return ResultErrorCode.LoginUserDeactivated;
            if (user.TrialEnded)
                return ResultErrorCode.LoginUserTrialEnded;
            if (!user.IsApprover)
                return ResultErrorCode.LoginUserIsNotAnApprover;
            return ResultErrorCode.None;
        }

        /// <summary>
        /// The approver's report, and the code that stops acting on it (None while it waits).
        /// </summary>
        static SeedReport FindReport(User user, int reportID, out ResultErrorCode code)
        {
            SeedReport report = seed.Reports.FirstOrDefault(r => r.Report.ID == reportID && r.Approver == user.Email);
            if (report == null)
                code = ResultErrorCode.ReportDoesNotExists;
            else if (report.State == TripReportActionType.Approved)
                code = ResultErrorCode.ReportAlreadyApproved;
            else if (report.State == TripReportActionType.Rejected)
                code = ResultErrorCode.ReportAlreadyRejected;
            else
                code = ResultErrorCode.None;
            return report;
        }

        static ApprovalResultXml Fail(ApprovalResultXml reply, ResultErrorCode code)
        {
            reply.Result.Success = false;
            reply.Result.ErrorCode = code;
            return reply;
        }
    }
}
