using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace TelvaRio.Tests
{
    /// <summary>
    /// Each job as a person does it: the start program on the stand-in phone, driven from its console,
    /// against a server stand-in of the test's own.
    /// </summary>
    public class AppJobsTests
    {
        private static int _lastHost = 20;
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets an empty data folder and
        /// starts the app as on a new phone.
        /// </summary>
        private readonly string _data = Built.TempFolder();

        private static Server NewServer(params string[] settings) => new Server("127.0.0." + Interlocked.Increment(ref _lastHost), settings);

        /// <summary>
        /// Writes size bytes of the letter a, so the file is exactly as large as asked, e.g. 300
        /// bytes for notes.txt.
        /// </summary>
        private string NewFile(string name, int size)
        {
            var path = Path.Combine(_data, name);
            File.WriteAllBytes(path, Enumerable.Repeat((byte)'a', size).ToArray());
            return path;
        }

        [Fact]
        public void FirstStartShowsTheDomainFormThatRefusesABadPort()
        {
            // screens[0] is the start screen and screens[3] the one after tap ConnectButton; 70000
            // is above the highest port, 65535.
            var screens = Phone.Run(_data, "type DomainEditText print.example.org", "type DomainPort 70000", "tap ConnectButton");
            Assert.Contains("[DomainFragment]\n  DomainEditText: \"\"", screens[0]);
            Assert.Contains("ErrorMessage: \"The port must be a number from 1 to 65535.\"", screens[3]);
            Assert.Contains("* animation: shake", screens[3]);
        }

        [Fact]
        public void ConnectShowsTheLoginFormAndBackReturnsToTheDomainForm()
        {
            using var server = NewServer();
            // screens[3] follows the connect and screens[4] the back tap, which must show the
            // domain form with the host and port still filled in.
            var screens = Phone.Run(_data, "type DomainEditText " + server.Host, "type DomainPort 80", "tap ConnectButton", "tap BackButton");
            Assert.Contains("[LoginFragment]", screens[3]);
            Assert.DoesNotContain("[DomainFragment]", screens[3]);
            Assert.Contains($"[DomainFragment]\n  DomainEditText: \"{server.Host}\"\n  DomainPort: \"80\"", screens[4]);
        }

        [Fact]
        public void SignInShowsThePrintCenterPageAfterAWrongPasswordShakesTheForm()
        {
            using var server = NewServer();
            // Signs in with a wrong password, then types the right one and taps again: screens[6]
            // follows the refused tap and screens[8] the second LoginButton tap.
            var screens = Phone.Run(_data, Phone.SignIn(server.Host, password: "rabbit").Concat(new[] { "type PasswordEdit wonderland", "tap LoginButton" }).ToArray());
            Assert.Contains("* animation: shake", screens[6]);
            Assert.DoesNotContain("LoginErrorMessage", screens[6]);
            Assert.Contains($"web: http://{server.Host}/myprintcenter?NoHeaderMode=1&cachebuster=", screens[8]);
            Assert.Contains("[200] \"Print Center - Alice Liddell (0 jobs)\"", screens[8]);
            Assert.Contains("[HeaderFragment]", screens[8]);
            Assert.DoesNotContain("[LoginFragment]", screens[8]);
            Assert.DoesNotContain("[OverlayFragment]", screens[8]);
        }

        [Fact]
        public void ASharedFileIsPrintedWithTheServersFinishingOptions()
        {
            using var server = NewServer();
            // screens[7] follows the share and screens[8] the hold on StatusLeft, by which the
            // page must show the new job.
            var screens = Phone.Run(_data, Phone.SignIn(server.Host).Concat(new[] { "share " + NewFile("notes.txt", 300), "hold StatusLeft" }).ToArray());
            var job = Assert.Single(server.Jobs("alice"));
            Assert.EndsWith("-notes.txt", job);
            Assert.Equal("{\"FinishingOptions\":{\"Duplex\":false,\"Mono\":true,\"PagesPerSide\":1,\"Copies\":1,\"DefaultPageSize\":\"A4\"}}", File.ReadAllText(job + ".json"));
            Assert.Contains("Alice Liddell (1 jobs)", screens[8]);
        }

        [Fact]
        public void AFilePickedAfterThePageAsksIsPrinted()
        {
            using var server = NewServer();
            // The page asks for a file twice, the camera denied the first time and allowed the
            // second: screens[7] to [9] follow the first three commands and screens[10] to [12]
            // the last three.
            var screens = Phone.Run(_data, Phone.SignIn(server.Host).Concat(new[]
            {
                "web app://fileUploadDelegate", "deny", "pick " + NewFile("notes.txt", 300),
                "web app://fileUploadDelegate", "allow", "pick " + NewFile("slides.pdf", 500)
            }).ToArray());
            Assert.Contains("* permission asked: android.permission.CAMERA", screens[7]);
            // Without the camera the chooser still opens, for the files alone.
            Assert.Contains("* chooser opened: Select a file to print", screens[8]);
            Assert.Contains("* permission asked: android.permission.CAMERA", screens[10]);
            Assert.Contains("* chooser opened: Select a file to print", screens[11]);
            // Stored names begin with a UTC time stamp, so ordering by name puts the earlier
            // upload, notes.txt, first.
            var jobs = server.Jobs("alice").Select(Path.GetFileName).OrderBy(j => j).ToArray();
            Assert.Equal(2, jobs.Length);
            Assert.EndsWith("-notes.txt", jobs[0]);
            Assert.EndsWith("-slides.pdf", jobs[1]);
        }

        [Fact]
        public void TooLargeAndUnsupportedFilesAreRefusedWithTheirMessages()
        {
            using var server = NewServer("--UploadLimit", "100");
            // screens[7] follows the big.pdf share, screens[8] the tap on Button1 that closes the
            // message, and screens[9] the setup.exe share.
            var screens = Phone.Run(_data, Phone.SignIn(server.Host).Concat(new[] { "share " + NewFile("big.pdf", 1000), "tap Button1", "share " + NewFile("setup.exe", 10) }).ToArray());
            Assert.Contains("MessageTitle: \"File too large\"\n  Message: \"This document is 1000 B; the print center takes documents up to 100 B.\"", screens[7]);
            Assert.DoesNotContain("[MessageDialogFragment]", screens[8]);
            Assert.Contains("MessageTitle: \"Unsupported file type\"\n  Message: \"Files of type .exe cannot be printed.\"", screens[9]);
            // Neither refused file may be stored.
            Assert.Empty(server.Jobs("alice"));
        }

        [Fact]
        public void AQrCodeReleasesItsJobsInThePage()
        {
            using var server = NewServer();
            // After the share: tap Qr, deny the camera (screens[9]), tap Qr again (screens[10]),
            // allow (screens[11]) and scan (screens[12]).
            var screens = Phone.Run(_data, Phone.SignIn(server.Host).Concat(new[]
            {
                "share " + NewFile("notes.txt", 300), "tap Qr", "deny", "tap Qr", "allow", "scan https://print.example.org/release#code=XYZ"
            }).ToArray());
            Assert.Contains("Qr: (button)", screens[7]);
            // A refusal once is asked again at the next tap.
            Assert.Contains("* permission asked: android.permission.CAMERA", screens[10]);
            Assert.DoesNotContain("[MessageDialogFragment]", screens[10]);
            Assert.Contains("* camera opened: Scan QR code to release jobs", screens[11]);
            Assert.Empty(server.Jobs("alice"));
            Assert.EndsWith("-notes.txt", Assert.Single(Directory.GetFiles(Path.Combine(server.JobsFolder, "alice", "released", "XYZ"), "*.txt")));
            Assert.Contains("\"Print Center - Alice Liddell (0 jobs, 1 released at XYZ)\"", screens[12]);
        }

        [Fact]
        public void SignOutReturnsToTheLoginFormAndForgetsTheSession()
        {
            using var server = NewServer();
            // screens[7] follows the Logo tap, which opens the sign-out popup, and screens[8]
            // follows its Sign out entry.
            var screens = Phone.Run(_data, Phone.SignIn(server.Host).Concat(new[] { "tap Logo", "tap TextTitle2" }).ToArray());
            Assert.Contains("[LogoutPopupFragment]\n  TextTitle1: \"Close\"\n  TextTitle2: \"Sign out\"", screens[7]);
            Assert.Contains("[LoginFragment]", screens[8]);
            Assert.DoesNotContain("[WebContentFragment]", screens[8]);
            // Single fails the test unless the data folder holds exactly one preferences file.
            var preferences = File.ReadAllText(Directory.GetFiles(_data, "*_preferences.json", SearchOption.AllDirectories).Single());
            Assert.DoesNotContain("AuthenticationTokens", preferences);
            Assert.DoesNotContain("\"User\"", preferences);
            // A new run on the same data folder must start at the login form.
            Assert.Contains("[LoginFragment]", Phone.Run(_data)[0]);
        }

        [Fact]
        public void ARestartWithTheSavedSessionOpensThePrintCenterAndUploadsForTheUser()
        {
            using var server = NewServer();
            // The first run only signs in and keeps its session in _data; the second run, on the
            // same folder, starts from it.
            Phone.Run(_data, Phone.SignIn(server.Host));
            var screens = Phone.Run(_data, "share " + NewFile("notes.txt", 300));
            Assert.Contains("\"Print Center - Alice Liddell (0 jobs)\"", screens[0]);
            Assert.DoesNotContain("[LoginFragment]", screens[0]);
            Assert.Single(server.Jobs("alice"));
        }

        [Fact]
        public void AnUploadAfterTheSessionEndedSignsOut()
        {
            using var server = NewServer();
            Phone.Run(_data, Phone.SignIn(server.Host));
            server.Stop();
            server.Start();
            var screens = Phone.Run(_data, "share " + NewFile("notes.txt", 300));
            Assert.Contains("[LoginFragment]", screens[1]);
            Assert.DoesNotContain("[WebContentFragment]", screens[1]);
        }

        [Fact]
        public void LosingTheNetworkShowsADialogAndAWaitingUploadIsSentWhenItIsBack()
        {
            using var server = NewServer();
            // screens[7] follows net off, screens[8] the share and screens[9] net on. The job
            // found on the server shows the waiting upload was sent after net on.
            var screens = Phone.Run(_data, Phone.SignIn(server.Host).Concat(new[] { "net off", "share " + NewFile("notes.txt", 300), "net on" }).ToArray());
            Assert.Contains("MessageTitle: \"Network disconnected\"", screens[7]);
            Assert.DoesNotContain("[MessageDialogFragment]", screens[9]);
            Assert.Single(server.Jobs("alice"));
        }

        [Fact]
        public void PageDelegatesShowTheRetryDialogAndOpenDocsInTheBrowser()
        {
            using var server = NewServer();
            var screens = Phone.Run(_data, Phone.SignIn(server.Host).Concat(new[]
            {
                $"web http://{server.Host}/myprintcenter?loadErrorDelegate", "tap Button1", "web https://community.vendor.example/docs/release", "back"
            }).ToArray());
            Assert.Contains("MessageTitle: \"Request timed out\"", screens[7]);
            Assert.Contains("Button1: \"Try again\"", screens[7]);
            Assert.DoesNotContain("[MessageDialogFragment]", screens[8]);
            Assert.Contains("* browser opened: https://community.vendor.example/docs/release", screens[9]);
            Assert.Contains("* home screen", screens[10]);
        }
    }
}
