/*
 * Drives the app through a PhoneSession. Its Send takes one text command, such as a tap, an answer
 * to a dialog, a push or a swipe, and returns the screen as lines like "page: ..." or "dialog:
 * title | text | [buttons]", which the tests check. Every test logs in first and disposes the
 * session when it ends. OpenMenu is the shared step that opens the menu dialog and picks an item
 * from it.
 */
using System;
using System.IO;
using System.Xml.Linq;
using Xunit;

namespace MileageBookApproval.Tests
{
    public class AppJobTests
    {
        /// <summary>
        /// Asserts that the tap brings up the menu dialog before answering, so a missing menu fails
        /// here rather than at the item.
        /// </summary>
        static string OpenMenu(PhoneSession phone, string item)
        {
            Assert.Contains("dialog: Menu |", phone.Send("tap menu_button_new.png"));
            return phone.Send("answer " + item);
        }

        [Fact]
        public void AboutShowsTheAppVersionFromTheManifest()
        {
            // The expected version comes from the manifest copied next to the test binaries, so a
            // new versionName needs no test change. The attribute lives in the Android XML
            // namespace, so a plain name would not find it.
            var manifest = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Android", "Properties", "AndroidManifest.xml"));
            var version = (string)manifest.Root.Attribute(XName.Get("versionName", "http://schemas.android.com/apk/res/android"));
            using var phone = new PhoneSession();
            phone.Login();
            var screen = OpenMenu(phone, "About");
            Assert.Contains("page: AboutForm", screen);
            Assert.Contains("label: Version " + version + "\n", screen);
        }

        [Fact]
        public void LogOffFromTheMenuAndByTheBackButton()
        {
            using var phone = new PhoneSession();
            phone.Login();
            Assert.Contains("page: LoginForm", OpenMenu(phone, "Log off"));
            // A restart must bring back the login page: logging off, by the menu here and by back
            // below, leaves no user to be logged in again.
            phone.RestartPhone();
            Assert.Contains("page: LoginForm", phone.Screen);
            Assert.Contains("page: ReportsForm", phone.Login());
            Assert.Contains("page: LoginForm", phone.Send("back"));
            phone.RestartPhone();
            Assert.Contains("page: LoginForm", phone.Screen);
            Assert.Contains("button: [Log in]", phone.Screen);
        }

        [Fact]
        public void PushMessagesShowInTheAppOrInTheTray()
        {
            using var phone = new PhoneSession();
            // Registering at login (hub and tags) throws nothing onto the screen.
            Assert.DoesNotContain("error:", phone.Login());
            Assert.Contains("dialog: Approval | A new report from Maria Sales is waiting for your approval. | [OK]", phone.Send("push NotificationNewReport.Maria Sales"));
            phone.Send("answer OK");
            // In front the push showed as a dialog; once the app is in the background, the same
            // kind of message has to land in the tray instead.
            phone.Send("home");
            var screen = phone.Send("push NotificationReminderMultipleReport.3");
            Assert.Contains("home: the app is in the background\nnotification: Approval | 3 reports are waiting for your approval.\n", screen);
        }

        [Fact]
        public void SwipingRightGoesBack()
        {
            using var phone = new PhoneSession();
            phone.Login();
            OpenMenu(phone, "About");
            Assert.Contains("page: ReportsForm", phone.Send("swipe right"));
            phone.Send("pick 264.6 km");
            phone.Send("tap icon_60_days_rule.png");
            // The icon opens a page over the trips, so one swipe pops it back to TripsForm.
            Assert.Contains("page: TripsForm", phone.Send("swipe right"));
            Assert.Contains("page: RejectCommentForm", phone.Send("tap Reject 1"));
            Assert.Contains("page: TripsForm", phone.Send("swipe right"));
        }
    }
}
