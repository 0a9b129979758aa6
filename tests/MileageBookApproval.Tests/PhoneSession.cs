using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using TalteLor.Approval.Xml;

namespace MileageBookApproval.Tests
{
    /// <summary>
    /// Starts the approval server stand-in on a free loopback port and the phone as the README
    /// starts them, with the phone's own HOME, and types commands into the phone.
    /// </summary>
    public sealed class PhoneSession : IDisposable
    {
        /// <summary>
        /// Default credentials used by both `Login` and `Call` when no others are passed.
        /// </summary>
        public const string Approver = "anna.approver@example.test";
        public const string ApproverPassword = "secret1";

        /// <summary>
        /// The solution directory, found once per test run. The stub DLL paths passed to `Start`
        /// are resolved against it.
        /// </summary>
        static readonly string Root = FindRoot();
        /// <summary>
        /// The build configuration of the test run, taken from the output folder's parent. For
        /// example, a base directory of `.../bin/Debug/net10.0/` gives `Debug`, so the stubs are
        /// loaded from their own `Debug` output.
        /// </summary>
        static readonly string Configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;

        Process server;
        Process phone;
        public string Home { get; }
        public string ServerAddress { get; }
        public string Screen { get; private set; }

        public PhoneSession(string home = null)
        {
            // Without a `home` argument, each session gets a new empty temp directory. Passing an
            // existing one lets a session reuse the data stored there.
            Home = home ?? Directory.CreateTempSubdirectory("phone-").FullName;
            server = StartServer(Home, out string serverAddress);
            ServerAddress = serverAddress;
            StartPhone();
        }

        static Process StartServer(string home, out string serverAddress)
        {
            // Binding to port 0 lets the OS choose a free loopback port. The listener is stopped
            // before the server starts, so the server can bind that port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            serverAddress = "http://127.0.0.1:" + port;

            // The server receives the port as its only argument, plus the same HOME as the phone.
            var server = Start("stubs/ApprovalServer/bin/" + Configuration + "/net10.0/ApprovalServer.dll", port.ToString(), home);
            // Blocks until the server prints its first line. A null line (the server's output
            // closed) or any other text ends startup with the server's error output in the
            // exception.
            var line = server.StandardOutput.ReadLine();
            if (line == null || !line.StartsWith("listening"))
                throw new InvalidOperationException("server did not start: " + server.StandardError.ReadToEnd());
            return server;
        }

        /// <summary>The phone is switched off and on again, keeping its HOME (its database).</summary>
        public void RestartPhone()
        {
            // `Kill` waits for the old process to exit before the new phone starts on the same
            // HOME, so the stored database carries over.
            Kill(phone);
            StartPhone();
        }

        void StartPhone()
        {
            // The first screen is read at once, so `Screen` already holds the start page when the
            // constructor returns.
            phone = Start("stubs/Phone/bin/" + Configuration + "/net10.0/Phone.dll", ServerAddress, Home);
            Screen = ReadScreen();
        }

        public string Send(string command)
        {
            // Without the flush, the command could sit in the buffer while `ReadScreen` waits for
            // output, and both sides would block.
            phone.StandardInput.WriteLine(command);
            phone.StandardInput.Flush();
            Screen = ReadScreen();
            return Screen;
        }

        /// <summary>Logs the seed approver in; the screen is then the reports list.</summary>
        public string Login(string email = Approver, string password = ApproverPassword)
        {
            // Each `Send` waits for the next screen, so the three steps happen strictly in order.
            Send("type Email " + email);
            Send("type Password " + password);
            return Send("tap Log in");
        }

        /// <summary>
        /// Sends one call straight to the server, as another phone of that user would (acting on
        /// the report when one is given), and returns the server's reply.
        /// </summary>
        public ApprovalResultXml Call(string apiName, int reportID = 0, string email = Approver, string password = ApproverPassword)
        {
            // A report action is added only for a non-zero `reportID`. Its `Action` is `Approved`
            // only for the API name `ApprovalApprove`; any other name gives `Rejected`.
            var request = new ApprovalXml { LoginInfo = new LoginInfo { Email = email, Password = password } };
            if (reportID != 0)
                request.TripReportAction = new TripReportAction { ReportID = reportID, Action = apiName == "ApprovalApprove" ? TripReportActionType.Approved : TripReportActionType.Rejected };
            using var client = new HttpClient();
            // Blocks on the async calls. The body is parsed whatever the HTTP status is.
            var reply = client.PostAsync(ServerAddress + "/" + apiName, new StringContent(request.ToXML(), Encoding.UTF8, "text/xml")).Result;
            return ApprovalResultXml.ParseXML(reply.Content.ReadAsStringAsync().Result);
        }

        string ReadScreen()
        {
            var text = new StringBuilder();
            string line;
            // Collects lines up to the marker, which is left out of the text. A null line means
            // the phone's output closed, and that is reported together with its error output.
            while ((line = phone.StandardOutput.ReadLine()) != null && line != "--- end ---")
                text.AppendLine(line);
            if (line == null)
                throw new InvalidOperationException("phone stopped: " + text + phone.StandardError.ReadToEnd());
            return text.ToString();
        }

        static Process Start(string dll, string argument, string home)
        {
            var info = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            info.ArgumentList.Add(Path.Combine(Root, dll));
            info.ArgumentList.Add(argument);
            // A separate HOME per session keeps each phone's data apart. The fixed `LC_ALL` keeps
            // the children's locale the same on every machine.
            info.Environment["HOME"] = home;
            info.Environment["LC_ALL"] = "C.UTF-8";
            return Process.Start(info);
        }

        static string FindRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "MileageBookApproval.sln")))
                dir = dir.Parent;
            return dir.FullName;
        }

        static void Kill(Process process)
        {
            // `Kill(true)` ends the whole process tree. A null process, as before any phone has
            // started, is skipped.
            if (process != null && !process.HasExited)
                process.Kill(true);
            process?.WaitForExit();
        }

        public void Dispose()
        {
            // The phone is killed first, then the server.
            Kill(phone);
            Kill(server);
        }
    }
}
