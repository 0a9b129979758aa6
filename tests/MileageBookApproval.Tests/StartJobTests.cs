/*
 * Starts a new session and checks that the first screen is the login page and that the app has
 * created its SQLite file under HOME.
 */
using System.IO;
using Xunit;

namespace MileageBookApproval.Tests
{
    public class StartJobTests
    {
        [Fact]
        public void StartShowsTheLoginPageAndCreatesTheDatabase()
        {
            using var phone = new PhoneSession();
            Assert.Contains("page: LoginForm", phone.Screen);
            Assert.Contains("entry: Email = ", phone.Screen);
            Assert.Contains("button: [Log in]", phone.Screen);
            Assert.True(File.Exists(Path.Combine(phone.Home, "Documents", "MileagebookApprovalDB.sqlite")));
        }
    }
}
