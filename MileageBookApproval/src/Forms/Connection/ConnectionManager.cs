/*
 * Talks to the approval server one request at a time. Each public call builds an ApprovalXml, most
 * through NewRequest with the user's stored credentials, and Send posts it on a pool thread to
 * ServerAddress plus an API name. An unreadable reply raises Failed, a cancelled one raises
 * nothing, and a readable one goes to a per-call handler. Most handlers use HandleResult, which
 * keeps the reply, lets App.DataContext store it and raises Success, while LoginType raises
 * LoginTypeFound. A successful Login also saves the user and makes it current in App.AppStorage
 * before the reply is stored.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TalteLor.Approval.Xml;
using MileageBook.Approval.Forms.Utilities;
using MileageBookApprovalApp;

namespace MileageBook.Approval.Forms.Connection
{
    /// <summary>
    /// One request to the approval server. The request is sent off the main thread and the events
    /// are raised from that thread, so the pages move their work to the main thread themselves.
    /// </summary>
    public class ConnectionManager
    {
        public static string ServerAddress { get; set; } = "http://127.0.0.1:5080";

        static readonly HttpClient httpClient = new HttpClient();

        /// <summary>
        /// Shared by every request of this instance; once cancelled it stays cancelled, so later
        /// requests on the same instance also end without an event.
        /// </summary>
        readonly CancellationTokenSource cancellation = new CancellationTokenSource();

        public event EventHandler Success;
        public event EventHandler<FailedEventArgs> Failed;
        public event EventHandler<LoginTypeFoundEventArgs> LoginTypeFound;

        /// <summary>
        /// The server's reply to the last request.
        /// </summary>
        public ApprovalResultXml ResultXml { get; private set; }

        /// <summary>
        /// The key is "Error" plus the enum member's name, so ResultErrorCode.None looks up
        /// "ErrorNone".
        /// </summary>
        public static string FromResultErrorCode(ResultErrorCode errorCode)
        {
            return LocalizationManager.GetString("Error" + errorCode);
        }

        public void CancelRequest()
        {
            cancellation.Cancel();
        }

        public void Login(Data.User user)
        {
            var request = NewRequest(user);
            request.Device = new TalteLor.Approval.Xml.Device
            {
                OS = DeviceInfo.OS(),
                OSCodeName = DeviceInfo.OSCodeName(),
                OSSDK = DeviceInfo.OSSDK(),
                OSVersion = DeviceInfo.OSVersion(),
                Model = DeviceInfo.Model(),
                Manufacturer = DeviceInfo.Manufacturer(),
                AppVersion = DeviceInfo.AppVersion()
            };
            Send("ApprovalLogin", request, xml =>
            {
                // The user is stored and made current before the reply is handled, since the
                // reports and settings are stored under the current user.
                if (xml.Result.Success)
                {
                    SetLoggedIn(StoreUser(user, xml.LoginType != null && xml.LoginType.IsADUser));
                }
                // HandleResult runs whether or not the login succeeded, so Success means a
                // readable reply; listeners check ResultXml.Result for the outcome.
                HandleResult(xml, "ApprovalLogin");
            });
        }

        /// <summary>
        /// Logs a known user in from what is stored, without the server.
        /// </summary>
        public void AutoLogin(Data.User user)
        {
            // No request is made: the user becomes current, ResultXml gets a successful result
            // with ErrorCode None for listeners that read it, and Success is raised synchronously
            // on the caller's thread without touching App.DataContext.
            SetLoggedIn(user);
            ResultXml = new ApprovalResultXml { Result = new Result { Success = true, ErrorCode = ResultErrorCode.None } };
            Success?.Invoke(this, EventArgs.Empty);
        }

        public void LoginType(string email)
        {
            // Sends only the email, without a password or sync time.
            var request = new ApprovalXml { LoginInfo = new LoginInfo { Email = email } };
            Send("ApprovalLoginType", request, xml =>
            {
                ResultXml = xml;
                // IsADUser is false when the reply carries no LoginType.
                LoginTypeFound?.Invoke(this, new LoginTypeFoundEventArgs { IsADUser = xml.LoginType != null && xml.LoginType.IsADUser });
            });
        }

        public void Approve(Data.User user, Data.TripReport report)
        {
            var request = NewRequest(user);
            request.TripReportAction = new TripReportAction { ReportID = (int)report.ReportID, Action = TripReportActionType.Approved, ActionPerformedByUserID = user.ID };
            Send("ApprovalApprove", request, xml => HandleResult(xml, "ApprovalApprove"));
        }

        public void Reject(Data.User user, Data.TripReport report)
        {
            var request = NewRequest(user);
            // The comment is read from the report, so the caller sets RejectComment before
            // calling.
            request.TripReportAction = new TripReportAction { ReportID = (int)report.ReportID, Action = TripReportActionType.Rejected, RejectComment = report.RejectComment, ActionPerformedByUserID = user.ID };
            Send("ApprovalReject", request, xml => HandleResult(xml, "ApprovalReject"));
        }

        public void RejectTrip(Data.User user, Data.TripReport report, Data.Trip trip, string reason)
        {
            var request = NewRequest(user);
            // The rejection time is the device's local clock at the moment the request is built.
            request.TripReportTripAction = new TripReportTripAction { ReportID = (int)report.ReportID, TripID = trip.TripID, Action = TripReportActionType.Rejected, RejectComment = reason, RejectDateTime = DateTime.Now };
            Send("ApprovalRejectTrip", request, xml => HandleResult(xml, "ApprovalRejectTrip"));
        }

        public void RejectTripCancelled(Data.User user, Data.TripReport report, Data.Trip trip)
        {
            var request = NewRequest(user);
            request.TripReportTripAction = new TripReportTripAction { ReportID = (int)report.ReportID, TripID = trip.TripID, Action = TripReportActionType.Cancelled };
            Send("ApprovalRejectTripCancelled", request, xml => HandleResult(xml, "ApprovalRejectTripCancelled"));
        }

        public void GetTripCoordinates(Data.User user, Data.Trip trip)
        {
            var request = NewRequest(user);
            // The route is requested by the trip's UniqueID rather than its TripID.
            request.TripIdentifier = new TripIdentifier { UniqueID = trip.UniqueID };
            Send("ApprovalGetTripCoordinates", request, xml => HandleResult(xml, "ApprovalGetTripCoordinates"));
        }

        static ApprovalXml NewRequest(Data.User user)
        {
            // Every request built here carries the email, password, AD flag and the user's last
            // sync ticks.
            return new ApprovalXml
            {
                LoginInfo = new LoginInfo { Email = user.EmailAddress, Password = user.Password, IsADUser = user.IsADAccount, LastSyncDateTimeTicks = user.LastSyncDateTimeTicks }
            };
        }

        /// <summary>
        /// Listeners rely on this order: ResultXml is set and the data context has stored the reply
        /// under its API name before Success is raised.
        /// </summary>
        void HandleResult(ApprovalResultXml xml, string apiName)
        {
            ResultXml = xml;
            App.DataContext.HandleXml(xml, apiName);
            Success?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Posts the request and hands a readable reply to onReply; a cancelled request raises
        /// nothing.
        /// </summary>
        void Send(string apiName, ApprovalXml request, Action<ApprovalResultXml> onReply)
        {
            // Everything below runs on a pool thread, including the events and onReply.
            var token = cancellation.Token;
            Task.Run(async () =>
            {
                ApprovalResultXml xml = null;
                try
                {
                    var content = new StringContent(request.ToXML(), Encoding.UTF8, "text/xml");
                    // Trailing slashes are trimmed from ServerAddress, so an address with or
                    // without a final '/' gives the same URL ending in "/" + apiName, for example
                    // "/ApprovalApprove".
                    using (var response = await httpClient.PostAsync(ServerAddress.TrimEnd('/') + "/" + apiName, content, token))
                    {
                        // A status outside the success range throws here and is handled like any
                        // other failure below.
                        response.EnsureSuccessStatusCode();
                        xml = ApprovalResultXml.ParseXML(await response.Content.ReadAsStringAsync());
                    }
                }
                catch (Exception)
                {
                    // Network errors, a bad status, unparsable XML and cancellation all end with
                    // xml set to null.
                    xml = null;
                }
                // Checked after the attempt, so once CancelRequest has run even a reply that did
                // arrive is dropped and no event is raised.
                if (token.IsCancellationRequested)
                {
                    return;
                }
                // A reply without a Result counts as a failure, so the handlers can rely on
                // xml.Result being set.
                if (xml == null || xml.Result == null)
                {
                    Failed?.Invoke(this, new FailedEventArgs());
                    return;
                }
                onReply(xml);
            });
        }

        static Data.User StoreUser(Data.User user, bool isADAccount)
        {
            // The user is matched by email; an unknown email gets a new record, whose ID of 0
            // sends it to Insert below.
            Data.User stored = Data.User.GetUser(user.EmailAddress) ?? new Data.User();
            stored.EmailAddress = user.EmailAddress;
            stored.Password = user.Password;
            stored.IsADAccount = isADAccount;
            stored.LastSyncDateTimeTicks = DateTime.Now.Ticks;
            if (stored.ID != 0)
            {
                stored.Update();
            }
            else
            {
                stored.Insert();
            }
            return stored;
        }

        static void SetLoggedIn(Data.User user)
        {
            // CurrentUserID scopes the stored reports and settings, and LastLoggedInUserID is left
            // in place when Logout clears the current user; the row is saved once after all three
            // assignments.
            App.AppStorage.CurrentUserID = user.ID;
            App.AppStorage.LastLoggedInUserID = user.ID;
            App.AppStorage.LoggedInUser = user;
            App.AppStorage.Update();
        }
    }
}
