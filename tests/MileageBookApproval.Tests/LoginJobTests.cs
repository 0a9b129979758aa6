/*
 * Checks the login page against the session's accounts. It covers the reports a login shows and
 * stores in the app's SQLite file under the session's home folder, and the dialogs for refused
 * accounts. It also covers a login without network, the return to the reports after a restart, and
 * an AD account that signs in from the email field alone.
 */
using System.IO;
using System.Linq;
using SQLite;
using Xunit;

namespace MileageBookApproval.Tests
{
    public class LoginJobTests
    {
        /// <summary>
        /// Counts only lines starting with two spaces and "row: ", the indented rows of the shown
        /// list; a screen with three such lines gives 3.
        /// </summary>
        static int RowCount(string screen) => screen.Split('\n').Count(l => l.StartsWith("  row: "));

        [Fact]
        public void LogInShowsTheWaitingReportsAndStoresThem()
        {
            using var phone = new PhoneSession();
            var screen = phone.Login();
            Assert.Contains("page: ReportsForm", screen);
            Assert.Contains("row: Erik Employee | 03/01/2026 - 03/31/2026", screen);
            Assert.Contains("row: Maria Sales | 03/01/2026 - 03/31/2026", screen);
            Assert.Contains("row: Erik Employee | 04/01/2026 - 04/15/2026", screen);
            using var db = new SQLiteConnection(Path.Combine(phone.Home, "Documents", "MileagebookApprovalDB.sqlite"));
            // The stored report IDs must be exactly 2041, 2042 and 2043 in this order, with twelve
            // trips across them.
            Assert.Equal(new long[] { 2041, 2042, 2043 }, db.QueryScalars<long>("SELECT ReportID FROM TripReport ORDER BY ReportID"));
            Assert.Equal(12, db.ExecuteScalar<int>("SELECT COUNT(*) FROM Trip"));
        }

        [Fact]
        public void RefusedLoginsShowTheirErrorOrOfferTheMileageBookApp()
        {
            using var phone = new PhoneSession();
            Assert.Contains("dialog: Error | The password is incorrect. | [OK]", phone.Login(PhoneSession.Approver, "wrong"));
            phone.Send("answer OK");
            Assert.Contains("dialog: Error | The account has been deactivated. | [OK]", phone.Login("dora.deactivated@example.test", "secret3"));
            phone.Send("answer OK");
            Assert.Contains("dialog: Error | The trial period of the account has ended. | [OK]", phone.Login("tom.trial@example.test", "secret4"));
            phone.Send("answer OK");
            Assert.Contains("dialog: Approval | This account is not a MileageBook user.", phone.Login("nobody@example.test", "secret9"));
            Assert.DoesNotContain("opened:", phone.Send("answer Cancel"));
            Assert.Contains("| This account is not an approver.", phone.Login("erik.employee@example.test", "secret5"));
            var screen = phone.Send("answer Get MileageBook");
            Assert.Contains("page: LoginForm", screen);
            Assert.Contains("opened: market://details?id=", screen);
        }

        [Fact]
        public void LoginWithoutNetworkUsesTheStoredUserAndALoggedInUserIsLoggedInAgain()
        {
            using var phone = new PhoneSession();
            phone.Login();
            phone.Send("tap menu_button_new.png");
            phone.Send("answer Log off");
            // Report 2041 is approved while no one is logged in, so the copy stored on the phone
            // is out of date.
            phone.Call("ApprovalApprove", 2041);
            phone.Send("offline");
            // The login page keeps the last user's email (typing it would ask the server for its login type).
            phone.Send("type Password wrong");
            // Offline, even a wrong password gets the connection dialog rather than the password
            // error.
            Assert.Contains("dialog: Connection failed | There is no network connection.", phone.Send("tap Log in"));
            phone.Send("answer OK");
            phone.Send("type Password " + PhoneSession.ApproverPassword);
            // Without network the stored reports show, the one approved elsewhere too.
            Assert.Equal(3, RowCount(phone.Send("tap Log in")));

            phone.RestartPhone();
            Assert.Contains("page: ReportsForm", phone.Screen);
            // After the restart the user is logged in again, and the list shows two rows instead
            // of the three seen offline.
            Assert.Equal(2, RowCount(phone.Screen));
        }

        [Fact]
        public void AdAccountSignsInThroughTheAuthenticatorWhenLeavingTheEmailField()
        {
            using var phone = new PhoneSession();
            // Only the email is typed, with no password, and this account still ends on the
            // reports page.
            var screen = phone.Send("type Email ben.ad@example.test");
            Assert.Contains("page: ReportsForm", screen);
            Assert.Contains("row: Maria Sales | 04/01/2026 - 04/30/2026", screen);
            using var db = new SQLiteConnection(Path.Combine(phone.Home, "Documents", "MileagebookApprovalDB.sqlite"));
            // The stored user row must carry the AD flag for this account.
            Assert.True(db.ExecuteScalar<bool>("SELECT IsADAccount FROM User WHERE EmailAddress = ?", "ben.ad@example.test"));
        }
    }
}
