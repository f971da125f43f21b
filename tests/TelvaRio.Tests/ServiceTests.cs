using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Android.Support.V4.App;
using Android.Widget;
using TelvaRio.Adaptor.Exceptions;
using TelvaRio.Adaptor.Interfaces;
using TelvaRio.Adaptor.Model;
using TelvaRio.Adaptor.Utils;
using TelvaRio.Droid;
using TelvaRio.Droid.AccountSettingStore;
using TelvaRio.Droid.BLL;
using TelvaRio.Droid.Fragements;
using Xunit;

namespace TelvaRio.Tests
{
    /// <summary>
    /// xUnit makes one instance for the test class and disposes it after the last test, so both
    /// servers live across the class's tests.
    /// </summary>
    public sealed class Servers : IDisposable
    {
        public Server Standard { get; } = new Server("127.0.0.10");

        /// <summary>An old server that takes only tiny documents.</summary>
        public Server Old { get; } = new Server("127.0.0.11", "--ApiVersion", "2.3", "--UploadLimit", "10");

        public void Dispose()
        {
            Standard.Dispose();
            Old.Dispose();
        }
    }

    /// <summary>The service layer as MainApplication's container joins it, against the server stand-in.</summary>
    public class ServiceTests : IClassFixture<Servers>
    {
        private readonly Servers _servers;
        /// <summary>
        /// Both come from the app's one container, so state one test sets through them is seen by
        /// later ones.
        /// </summary>
        private readonly IEvritroService _service = App.Get<IEvritroService>();
        private readonly IUserAccountSettingManager _profile = App.Get<IUserAccountSettingManager>();

        public ServiceTests(Servers servers)
        {
            _servers = servers;
        }

        private async Task SignIn(Server server, string user = "alice", string password = "wonderland")
        {
            Assert.True(await _service.ValidateDomain(server.Host, 80, "/myprintcenter"));
            Assert.True(await _service.Logon(user, password, "/EvritroAPI/logon?KeepMeLoggedIn=yes"));
        }

        /// <summary>
        /// Uploads size zero bytes under fileName with default finishing options, ignoring
        /// progress, to the given user's jobs path.
        /// </summary>
        private Task Upload(string fileName, int size, string user = "alice") =>
            _service.UploadDocument(new byte[size], fileName, new PrintJobUploadFinishingOptions { FinishingOptions = new PrintJobFinishingOptions() },
                (sent, total) => { }, CancellationToken.None, $"/EvritroAPI/{user}/printjobs");

        [Fact]
        public async Task DomainCheckRefusesBadPortsHostNamesAndUnreachableHosts()
        {
            // 65536 and 0 lie just outside 1 to 65535, printserver has no dot, and nothing listens
            // on 127.0.0.99.
            var port = await Assert.ThrowsAsync<ExpectedHostPortOutSideRange>(() => _service.ValidateDomain("print.example.org", 65536, "/myprintcenter"));
            Assert.Equal("The port must be a number from 1 to 65535.", port.Message);
            await Assert.ThrowsAsync<ExpectedHostPortOutSideRange>(() => _service.ValidateDomain("print.example.org", 0, "/myprintcenter"));
            await Assert.ThrowsAsync<ExpectedInvalidateDomainName>(() => _service.ValidateDomain("printserver", 80, "/myprintcenter"));
            await Assert.ThrowsAsync<ExpectedCanNotReachHost>(() => _service.ValidateDomain("127.0.0.99", 80, "/myprintcenter"));
            // A host that takes the connection and never answers times out, and the known server stays.
            Assert.True(await _service.ValidateDomain(_servers.Standard.Host, 80, "/myprintcenter"));
            // The listener accepts connections but never answers, so the request runs into the
            // service's timeout.
            var silent = new TcpListener(IPAddress.Parse("127.0.0.98"), 80);
            silent.Start();
            try
            {
                await Assert.ThrowsAsync<ExpectedRequestTimeOut>(() => _service.ValidateDomain("127.0.0.98", 80, "/myprintcenter"));
                // The failed check leaves the endpoint of the last good one, on .10; http on port
                // 80 shows no port in the URI.
                Assert.Equal(new Uri("http://127.0.0.10/"), _profile.EvritroServerEndpoint);
            }
            finally
            {
                silent.Stop();
            }
        }

        [Fact]
        public async Task DomainCheckKeepsTheServerPlainHttpOnPort80()
        {
            Assert.True(await _service.ValidateDomain(_servers.Standard.Host, 80, "/myprintcenter"));
            Assert.Equal(new Uri("http://127.0.0.10/"), _profile.EvritroServerEndpoint);
        }

        [Fact]
        public async Task SignInStoresTheSessionCookiesAndTheUserWithItsUri()
        {
            await SignIn(_servers.Standard);
            var cookies = _profile.AuthenticationTokens.Cast<System.Net.Cookie>().Select(c => c.Name).ToArray();
            Assert.Contains("EvritroSession", cookies);
            Assert.True(_profile.IsAuthenticated);
            var stored = new SharedPreferencesStore().ReadSetting<User>("User");
            Assert.Equal("Alice Liddell", stored.DisplayName);
            Assert.Equal("alice", stored.UserUri);
            Assert.Equal("Allow", stored.Privileges.Printing.WebUpload);
            _service.Logoff();
            Assert.Null(_profile.User);
            Assert.Null(_profile.AuthenticationTokens);
        }

        [Fact]
        public async Task SignInRefusesAWrongPasswordAndAnEmptyUserName()
        {
            Assert.True(await _service.ValidateDomain(_servers.Standard.Host, 80, "/myprintcenter"));
            await Assert.ThrowsAsync<ExpectedInvailidateCredential>(() => _service.Logon("alice", "rabbit", "/EvritroAPI/logon?KeepMeLoggedIn=yes"));
            await Assert.ThrowsAsync<ExpectedInvailidateCredential>(() => _service.Logon("", "wonderland", "/EvritroAPI/logon?KeepMeLoggedIn=yes"));
        }

        [Fact]
        public async Task SyncStoresTheServerSettingsFinishingOptionsAndUploadText()
        {
            Assert.True(await _service.ValidateDomain(_servers.Standard.Host, 80, "/myprintcenter"));
            Assert.True(await _service.SyncServerSettingsToUserProfile("/EvritroAPI/settings"));
            Assert.True(await _service.SyncServerTextToUserProfile("/EvritroAPI/client/text?jsVariable=TelvaRioCenterText"));
            Assert.Equal(10485760, _profile.MaximumAllowedUpload);
            Assert.True(_profile.QRCodeReleaseEnabled);
            Assert.Equal(new Version(4, 12, 0), _profile.EvritroServerVersion);
            var options = _profile.DefaultFinishingOptionsForUpload;
            Assert.Equal((false, true, 1, 1, "A4"), (options.Duplex, options.Mono, options.PagesPerSide, options.Copies, options.DefaultPageSize));
            // The text is stored with its {DocumentSize} placeholder still unfilled.
            Assert.StartsWith("This document is {DocumentSize};", _profile.UploadSizeErrorMessage);
        }

        [Fact]
        public async Task SyncRefusesAServerBelowApiVersion24()
        {
            Assert.True(await _service.ValidateDomain(_servers.Old.Host, 80, "/myprintcenter"));
            // Old's API version 2.3 makes the sync fail.
            await Assert.ThrowsAsync<ExpectedApiVersionTooLow>(() => _service.SyncServerSettingsToUserProfile("/EvritroAPI/settings"));
        }

        [Fact]
        public async Task UploadLandsInTheJobsFolderWithItsProgressReported()
        {
            await SignIn(_servers.Standard);
            long sent = 0, total = -1;
            await _service.UploadDocument(new byte[40000], "report.pdf", new PrintJobUploadFinishingOptions { FinishingOptions = new PrintJobFinishingOptions() },
                (s, t) => (sent, total) = (s, t), CancellationToken.None, "/EvritroAPI/alice/printjobs");
            Assert.Contains(_servers.Standard.Jobs("alice"), f => f.EndsWith("-report.pdf") && new FileInfo(f).Length == 40000);
            // The counted body is the whole multipart form, the file with its part headers and the
            // metadata field, so the total is above the 40000 file bytes, and the last report has
            // sent equal to it.
            Assert.True(total > 40000);
            Assert.Equal(total, sent);
        }

        [Fact]
        public async Task RefusedUploadsRaiseTheirErrors()
        {
            // Each step sets up the next: signing in as bob replaces alice's session, and checking
            // Old's domain moves the service to a server that never saw that session.
            var unknown = await Assert.ThrowsAsync<ExpectedUnSupportedFileType>(() => Upload("setup.exe", 10));
            Assert.Equal("Files of type .exe cannot be printed.", unknown.Message);
            await SignIn(_servers.Standard);
            await Assert.ThrowsAsync<ExpectedUnSupportedFileType>(() => Upload("drawing.svg", 10));
            await SignIn(_servers.Standard, "bob", "builder");
            await Assert.ThrowsAsync<ExpectedFileUploadDeny>(() => Upload("note.txt", 10, "bob"));
            Assert.True(await _service.ValidateDomain(_servers.Old.Host, 80, "/myprintcenter"));
            // Old runs in its own process, whose sessions hold no token of the Standard server, so
            // it answers 401.
            await Assert.ThrowsAsync<ExpectedAuthdicationNeeded>(() => Upload("note.txt", 5));
            await SignIn(_servers.Old);
            // 20 bytes are over Old's 10-byte limit.
            await Assert.ThrowsAsync<ExpectedFileSizeTooLarge>(() => Upload("note.txt", 20));
            // A status the service does not name, and a server that is gone, are failures too.
            await Assert.ThrowsAsync<ExpectedFileUploadIssue>(() => _service.UploadDocument(new byte[5], "note.txt",
                new PrintJobUploadFinishingOptions { FinishingOptions = new PrintJobFinishingOptions() }, (sent, total) => { }, CancellationToken.None, "/EvritroAPI/alice/jobs"));
            // With Old stopped nothing answers; it is started again in finally because later tests
            // of the class still use it.
            _servers.Old.Stop();
            try
            {
                await Assert.ThrowsAsync<ExpectedFileUploadIssue>(() => Upload("note.txt", 5));
            }
            finally
            {
                _servers.Old.Start();
            }
        }

        [Fact]
        public void ExpectedErrorsCarryTheirTitleAndMessageFromTheStrings()
        {
            // Forces the app's start, so the strings the errors read are in place.
            App.Get<IStringLocator>();
            var error = new ExpectedUnSupportedFileType(".exe");
            Assert.Equal("Unsupported file type", error.Title);
            Assert.Equal("Files of type .exe cannot be printed.", error.Message);
            Assert.Equal("Server upgrade needed", new ExpectedApiVersionTooLow().Title);
        }

        [Fact]
        public void LoggerTracesReachTheLog()
        {
            App.Get<ITrace>();
            var log = new StringWriter();
            var standardError = System.Console.Error;
            // The log is caught by swapping the process-wide Console.Error, which is put back in
            // finally.
            System.Console.SetError(log);
            try
            {
                Logger.TraceError("Upload of {0} failed", args: new object[] { "note.txt" });
                Logger.TraceDiagnostic("Sending data: {\"Copies\":1}");
                App.Get<ITrace>().Trace(TraceLevel.Error, "{tag}", "Retry {0}", 2);
            }
            finally
            {
                System.Console.SetError(standardError);
            }
            Assert.Contains("[Error]", log.ToString());
            Assert.Contains("Upload of note.txt failed", log.ToString());
            Assert.Contains("Sending data: {\"Copies\":1}", log.ToString());
            Assert.Contains("{tag}:Error:Retry 2", log.ToString());
        }

        /// <summary>
        /// Adds each fragment to the inner container, tagged with its type's full name, and runs
        /// the transaction at once so they are added when this returns.
        /// </summary>
        private static FragmentActivity ActivityWith(params Fragment[] fragments)
        {
            var activity = new FragmentActivity();
            activity.SetContentView(Resource.Layout.ActivityMain);
            var transaction = activity.SupportFragmentManager.BeginTransaction();
            foreach (var fragment in fragments)
                transaction.Add(Resource.Id.root_innerfragmentcontainer, fragment, fragment.GetType().FullName);
            transaction.Commit();
            activity.SupportFragmentManager.ExecutePendingTransactions();
            return activity;
        }

        [Fact]
        public void EveryFragmentFindsTheViewsItsCodeLooksUp()
        {
            App.Device.Run(() =>
            {
                var fragments = new BaseFragment[]
                {
                    new DomainFragment(), new LoginFragment(), new HeaderFragment(), new LogoutPopupFragment(),
                    new MessageDialogFragment(), new OverlayFragment(), new WebContentFragment()
                };
                ActivityWith(fragments);
                // A set MContentView shows that the fragment built its view; the message names the
                // fragment that failed.
                Assert.All(fragments, f => Assert.True(f.IsAdded && f.MContentView != null, f.GetType().Name));
            });
        }

        [Fact]
        public void UiWorkReachesTheMainThreadInTheOrderItWasAsked()
        {
            FragmentActivity activity = null;
            // Only the activity is made on the device thread; the 400 requests come from the test
            // thread.
            App.Device.Run(() => activity = ActivityWith());
            var order = new List<int>();
            // Many free workers, as in a busy app, take the queued work at once.
            ThreadPool.SetMinThreads(32, 32);
            for (var i = 0; i < 400; i++)
            {
                var asked = i;
                activity.MyRunOnUiThread(() => order.Add(asked));
            }
            Assert.True(SpinWait.SpinUntil(() => order.Count == 400, 20000));
            // order is added to only on the main thread and must read 0 to 399 in sequence.
            Assert.Equal(Enumerable.Range(0, 400), order);
        }

        [Fact]
        public void ADialogButtonRunsOnlyTheActionOfTheDialogOnScreen()
        {
            var first = 0;
            var second = 0;
            App.Device.Run(() =>
            {
                var dialog = new MessageDialogFragment();
                ActivityWith(dialog);
                // The second Show replaces the first on the same dialog; its button has no title,
                // so Button1 shows Ok.
                dialog.Show("Retry", "Server not found", new MessageButton { Title = "Retry", Action = () => first++ }, null);
                dialog.Show("Upload failed", "Too large", new MessageButton { Action = () => second++ }, null);
                var button = dialog.FindViewById<TextView>(Resource.Id.Button1);
                Assert.Equal("Ok", button.Text);
                button.PerformClick();
            });
            // Only the second dialog's action ran.
            Assert.Equal((0, 1), (first, second));
        }
    }
}
