using System.IO;
using System.Linq;
using SQLite;
using MileageBook.Approval.Forms.Data;
using TalteLor.Approval.Xml;
using Xunit;

namespace MileageBookApproval.Tests
{
    public class ReportsJobTests
    {
        /// <summary>
        /// Keeps only list rows, which are screen lines beginning with two spaces and `row: `.
        /// Labels, dialogs and pages are dropped.
        /// </summary>
        static string[] Rows(string screen) => screen.Split('\n').Where(l => l.StartsWith("  row: ")).ToArray();

        [Fact]
        public void ReportsListShowsEachWaitingReportOrTheNoWaitingText()
        {
            using var phone = new PhoneSession();
            var screen = phone.Login();
            // All three rows use one rate per km. For example, 144.3 × 3.79 = 546.897, shown as
            // 546.90, and 264.6 × 3.79 = 1002.834, shown as 1002.83. Only the first row has a
            // calculation text, and only the third has the earlier-rejection note.
            Assert.Equal(new[]
            {
                "  row: Erik Employee | 03/01/2026 - 03/31/2026 | 2 | 2 | [icon_arrow_right_darkblue.png] | Trips | 4 | Distance | 144.3 km | Amount | 546.90 | Calculation | Business trips: 3, 144.3 km x 3.79 per km = 546.90. Private trips: 1, 10.8 km, not paid. | [Reject] | [Approve]",
                "  row: Maria Sales | 03/01/2026 - 03/31/2026 | 1 | 3 | [icon_arrow_right_darkblue.png] | Trips | 4 | Distance | 264.6 km | Amount | 1002.83 | Calculation | [Reject] | [Approve]",
                "  row: Erik Employee | 04/01/2026 - 04/15/2026 | 1 | 3 | [icon_arrow_right_darkblue.png] | Trips | 3 | Distance | 109.2 km | Amount | 413.87 | Calculation | This report has trips that were rejected before | [Reject] | [Approve]",
            }, Rows(screen));
            Assert.DoesNotContain("No reports are waiting", screen);

            phone.Send("tap menu_button_new.png");
            phone.Send("answer Log off");
            // For this account, typing the email alone already reaches the list, with one row and
            // no password or `Log in` step.
            Assert.Single(Rows(phone.Send("type Email ben.ad@example.test")));
            // Approving the account's only report leaves the list empty, and the no-waiting label
            // takes the place of the rows.
            phone.Send("tap Approve");
            screen = phone.Send("answer Approve");
            Assert.Contains("label: No reports are waiting for approval.", screen);
            Assert.Empty(Rows(screen));
        }

        [Fact]
        public void SynchronizeFromTheMenuAndByPullingTheList()
        {
            using var phone = new PhoneSession();
            Assert.Equal(3, Rows(phone.Login()).Length);
            // The approval goes straight to the server. The phone still shows the report until it
            // synchronizes.
            phone.Call("ApprovalApprove", 2041);
            phone.Send("tap menu_button_new.png");
            var rows = Rows(phone.Send("answer Synchronize"));
            Assert.Equal(2, rows.Length);
            Assert.DoesNotContain(rows, r => r.Contains("Erik Employee | 03/01/2026"));

            phone.Call("ApprovalReject", 2042);
            // `refresh` is the pull-to-refresh gesture. No `busy:` line must be left on the
            // returned screen.
            var screen = phone.Send("refresh");
            Assert.DoesNotContain("busy:", screen);
            Assert.StartsWith("  row: Erik Employee | 04/01/2026", Assert.Single(Rows(screen)));
        }

        [Fact]
        public void ApproveAReportFromItsRowAfterConfirming()
        {
            using var phone = new PhoneSession();
            phone.Login();
            // With the phone offline, confirming the approval shows a connection dialog, and the
            // list keeps all three rows.
            phone.Send("offline");
            phone.Send("tap Approve 1");
            Assert.Contains("dialog: Connection failed | There is no network connection.", phone.Send("answer Approve"));
            Assert.Equal(3, Rows(phone.Send("answer OK")).Length);

            phone.Send("online");
            // The first tap only opens the confirmation. Cancelling keeps the list unchanged.
            Assert.Contains("dialog: Approve report | Do you want to approve this report? | [Approve] [Cancel]", phone.Send("tap Approve 1"));
            Assert.Equal(3, Rows(phone.Send("answer Cancel")).Length);
            phone.Send("tap Approve 1");
            var rows = Rows(phone.Send("answer Approve"));
            Assert.Equal(2, rows.Length);
            Assert.DoesNotContain(rows, r => r.Contains("Erik Employee | 03/01/2026"));
            // The server's refusal of a second approval shows that the phone's approval reached
            // it.
            Assert.Equal(ResultErrorCode.ReportAlreadyApproved, phone.Call("ApprovalApprove", 2041).Result.ErrorCode);

            // Rejected on another phone meanwhile: the server refuses, and the report stays waiting here.
            phone.Call("ApprovalReject", 2042);
            phone.Send("tap Approve 1");
            Assert.Contains("dialog: Error | ", phone.Send("answer Approve"));
            // Reads the phone's own SQLite file under its HOME, to check that a refused approval
            // leaves the report in the `Waiting` state.
            using var db = new SQLiteConnection(Path.Combine(phone.Home, "Documents", "MileagebookApprovalDB.sqlite"));
            Assert.Equal((int)ApprovalState.Waiting, db.ExecuteScalar<int>("SELECT StateRaw FROM TripReport WHERE ReportID = 2042"));
        }

        [Fact]
        public void RejectAReportWithAReason()
        {
            using var phone = new PhoneSession();
            phone.Login();
            phone.Send("tap Reject 2");
            // On the reject page opened by `tap Reject 2`, submitting without a reason gives the
            // error dialog.
            Assert.Contains("dialog: Error | Please enter a reason for the rejection. | [OK]", phone.Send("tap Reject"));
            phone.Send("answer OK");
            phone.Send("type Too many trips to Hillerød");
            var rows = Rows(phone.Send("tap Reject"));
            Assert.Equal(2, rows.Length);
            Assert.DoesNotContain(rows, r => r.Contains("Maria Sales"));
            // The server refuses a second rejection, and the typed reason is stored in the local
            // report row.
            Assert.Equal(ResultErrorCode.ReportAlreadyRejected, phone.Call("ApprovalReject", 2042).Result.ErrorCode);
            using var db = new SQLiteConnection(Path.Combine(phone.Home, "Documents", "MileagebookApprovalDB.sqlite"));
            Assert.Equal("Too many trips to Hillerød", db.ExecuteScalar<string>("SELECT RejectComment FROM TripReport WHERE ReportID = 2042"));

            // Approved on another phone meanwhile: the server refuses, and after cancelling the report stays waiting here.
            phone.Call("ApprovalApprove", 2041);
            phone.Send("tap Reject 1");
            phone.Send("type Not needed");
            // The server refused this rejection because the report was already approved elsewhere.
            // After the error and `Cancel`, the local state stays `Waiting`.
            Assert.Contains("dialog: Error | ", phone.Send("tap Reject"));
            phone.Send("answer OK");
            phone.Send("tap Cancel");
            Assert.Equal((int)ApprovalState.Waiting, db.ExecuteScalar<int>("SELECT StateRaw FROM TripReport WHERE ReportID = 2041"));
        }
    }
}
