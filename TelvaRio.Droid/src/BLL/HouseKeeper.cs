/*
 * Coordinates the Android client between the UI operator and the service layer. The service and
 * user profile are resolved lazily from the service locator. UI events, dialogs and overlays are
 * pushed to the current IOperator through TryUi, which does nothing until SetOperator is called.
 * Auth cookies are copied into the WebView cookie store once per login. Domain validation and
 * profile sync run on background threads with up to two retries that share one counter. Uploads
 * take two steps: SetPendingFileUploadInfo reads a shared intent into memory, then
 * StartPendingUpload checks the size and sends it with a cancellable progress overlay.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Net;
using TelvaRio.Adaptor;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Webkit;
using TelvaRio.Droid.BLL;
using TelvaRio.Adaptor.Exceptions;
using TelvaRio.Adaptor.Extensions;
using TelvaRio.Adaptor.Interfaces;
using TelvaRio.Adaptor.Model;

namespace TelvaRio.Droid.BLL
{
    public class HouseKeeper
    {
        private CookieManager _cookieManager;
        /// <summary>
        /// Set once the auth cookies have been copied into the WebView cookie store. Logout clears
        /// it, so the next GetAuthWebUrl rewrites the cookies for the new session.
        /// </summary>
        private bool _cookieSynced;
        private CookieSyncManager _cookieSyncManager;
        private IOperator _currentOperator;
        private IEvritroService _service;
        private IUserAccountSettingManager _userProfile;
        /// <summary>
        /// Static, so one lock is shared by every instance; it serializes TryCancelRequest.
        /// </summary>
        private static readonly object Locker = new object();
        /// <summary>
        /// Shared by both the profile-sync and the domain-validation retries. SyncProfile and
        /// OnResume reset it to zero.
        /// </summary>
        private int connectionRetry;
        /// <summary>
        /// With the "less than" test the counter goes 0, 1, 2, so a failing operation runs at most
        /// three times in all.
        /// </summary>
        private const int MAXRETRY = 2;

        private bool _hasInternet = false;

        #region Private Property
        /// <summary>
        /// Each of these properties resolves its object on first read and caches it in the field.
        /// </summary>
        private CookieManager CookieManager => _cookieManager ?? (_cookieManager = CookieManager.Instance);

        private CookieSyncManager CookieSyncManager => _cookieSyncManager ?? (_cookieSyncManager = CookieSyncManager.CreateInstance(Android.App.Application.Context));

        private IEvritroService MyService => _service ?? (_service = CommonServiceLocator.ServiceLocator.Current.GetInstance<IEvritroService>());

        private IUserAccountSettingManager MyUserProfile => _userProfile ?? (_userProfile = CommonServiceLocator.ServiceLocator.Current.GetInstance<IUserAccountSettingManager>());

        /// <summary>
        /// Set by SetPendingFileUploadInfo and consumed by StartPendingUpload. It holds the whole
        /// file content in memory.
        /// </summary>
        private FileUploadInfo PendingFileUpload { get; set; }

        #endregion

        #region Public Members
        public string LastScannedCode { get; set; }
        #endregion

        #region Public Properties 
        public bool HasInternet
        {
            get { return _hasInternet; }
            // The UI is notified on every assignment, even when the value does not change.
            // StartPendingUpload relies on this to re-show the offline state.
            set
            {
                _hasInternet = value;
                TryUi(o => o.HandleInternetStatusChange(_hasInternet));
            }
        }

        public string ApplicationVersion { get; }

        public string ApplicationName { get; }

        public long MaxUploadSize => MyUserProfile.MaximumAllowedUpload;

        public string MaxUploadSizeErrorMessage => MyUserProfile.UploadSizeErrorMessage;

        /// <summary>
        /// Empty when no endpoint is configured. OnResume treats empty as "ask for a domain".
        /// </summary>
        public string DomainName => MyUserProfile.EvritroServerEndpoint == null ? string.Empty : MyUserProfile.EvritroServerEndpoint.Host;

        /// <summary>
        /// An endpoint with port 8443 gives 8443. No endpoint, or a port that is not positive,
        /// gives 443.
        /// </summary>
        public int DomainPort => MyUserProfile.EvritroServerEndpoint != null && MyUserProfile.EvritroServerEndpoint.Port > 0
            ? MyUserProfile.EvritroServerEndpoint.Port
            : 443;

        public bool IsAuthenticated => MyUserProfile.IsAuthenticated;

        public Version ApiVersion => MyUserProfile.EvritroServerVersion;

        public string DisplayName => MyUserProfile.User != null ? MyUserProfile.User.DisplayName : string.Empty;

        /// <summary>
        /// Exact, case-sensitive match against "Allow".
        /// </summary>
        public bool AllowUpload => MyUserProfile.User.Privileges.Printing.WebUpload == "Allow";

        public bool AllowQRCodeScanner => MyUserProfile.QRCodeReleaseEnabled;
        #endregion

        #region Public Construtor
        public HouseKeeper(IUserAgentInfo useragent)
        {
            // Runs before any operator is set, so this assignment notifies nobody.
            HasInternet = true;
            if (useragent == null)
            {
                throw new Exception("IUserAgentInfo is required");
            }
            ApplicationName = useragent.Application;
            ApplicationVersion = useragent.ApplicationVersion;
            // The default network callback is only registered on Android N (API 24) and later.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
            {
                Utility.AppConnectivityManager.RegisterDefaultNetworkCallback(new MyNetworkCallback());
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Returns the URL the WebView should load. It returns an empty string, and raises
        /// NeedDomain, when no server is configured. On the first call after login, or after a
        /// logout, it replaces the WebView cookies with the profile's auth tokens. The target URL
        /// is then either built or adjusted.
        /// </summary>
        public string GetAuthWebUrl(string targetUrl = "")
        {
            if (MyUserProfile.EvritroServerEndpoint == null)
            {
                AssignTask(UiEvent.NeedDomain);
                return string.Empty;
            }
            if (!_cookieSynced)
            {
                // The API 21+ path clears cookies and flushes them to disk before assigning. Older
                // versions do the same inside a CookieSyncManager sync. In both cases, clearing
                // first means cookies from an earlier session cannot mix with the new tokens.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                {
                    CookieManager.RemoveAllCookies(null);
                    CookieManager.Flush();
                    AssignCookies();
                }
                else
                {
                    CookieSyncManager.StartSync();
                    CookieManager.RemoveAllCookie();
                    CookieManager.RemoveSessionCookie();
                    AssignCookies();
                    CookieSyncManager.Sync();
                    CookieSyncManager.StopSync();
                }
                _cookieSynced = true;
            }
            if (string.IsNullOrEmpty(targetUrl))
            {
                targetUrl = new UriBuilder(MyUserProfile.EvritroServerEndpoint){ 
                    Path = "myprintcenter",
                    Query = "NoHeaderMode=1&cachebuster=" + DateTime.Now.Ticks.ToString()
                }.Uri.ToString();
            }
            else if (IsPpcWeb(targetUrl) && !targetUrl.Contains("NoHeaderMode") && !targetUrl.Contains(".asp"))
            {
                string separator = targetUrl.Contains("?") ? "&" : "?";
                targetUrl = string.Concat(targetUrl, separator, "NoHeaderMode=1");
            }
            return targetUrl;
        }

        /// <summary>
        /// The match is a case-insensitive substring test on "&lt;domain&gt;/myprintcenter". With
        /// no domain configured, it matches any URL containing "/myprintcenter".
        /// </summary>
        public bool IsPpcWeb(string targetUrl)
        {
            if (string.IsNullOrEmpty(targetUrl))
            {
                return false;
            }
            targetUrl = targetUrl.ToLower();
            return targetUrl.Contains(DomainName.ToLower() + "/myprintcenter");
        }

        /// <summary>
        /// Logs off at the service, marks the cookies for a rewrite, and forgets every overlay key
        /// without hiding the overlay. Only then does it tell the UI to log out.
        /// </summary>
        public void Logout()
        {
            MyService.Logoff();
            _cookieSynced = false;
            ClearLoadingThread();
            AssignTask(UiEvent.Logout);
        }

        public bool IsAnyThreadLoading(OverlayType key)
        {
            lock (_overlayTypeLoadedLock)
            {
                return _overlayTypeLoaded.Contains(key);
            }
        }

        /// <summary>
        /// A token taken from a CancellationTokenSource reports CanBeCanceled as true, so
        /// cancellation is attempted. The source is then replaced, so later reads of Token do not
        /// get an already-cancelled token. The upload overlay key is removed either way.
        /// </summary>
        public void TryCancelRequest()
        {
            lock (Locker)
            {
                if (_cancellationTokenSource.Token.CanBeCanceled)
                {
                    try
                    {
                        _cancellationTokenSource.Cancel();
                    }
                    finally
                    {
                        _cancellationTokenSource = new CancellationTokenSource();
                    }
                }
                HideOverLayer(OverlayType.FileUpload);
            }
        }
        #endregion

        #region Injection JS support

        /// <summary>
        /// Script text keyed by lower-case asset file name. It is guarded by _cacheJsContentlocker.
        /// </summary>
        private readonly Dictionary<string, string> _cacheJsContent = new Dictionary<string, string>();

        /// <summary>
        /// JsType.PrintCenter maps to "printcenter.js", which is read from the APK assets once and
        /// then served from the cache. If the asset fails to open, the exception propagates and
        /// nothing is cached.
        /// </summary>
        public string GetEmbedString(JsType jsType)
        {
            var jsfile = jsType.ToString() + ".js";
            jsfile = jsfile.ToLower();
            return GetCacheData(jsfile, () =>
            {
                using (var sr = new StreamReader(Android.App.Application.Context.Assets.Open(jsfile)))
                {
                    return sr.ReadToEnd();
                }
            });
        }
        #endregion


        #region Others Public Methods

        /// <summary>
        /// Validate the credential
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="onComplete"> Usually want to hide the login pane.</param>
        public async void ValidateCredential(string username,string password,Action onComplete , Action<ExpectedExcetpion> onError,Action onSucess)
        {
            // Every exception is turned into an onError call. onComplete then runs on both success
            // and failure, and onSucess plus the LoginSuccess event run only when Logon returns
            // true.
            var result = false;
            try
            {
                result = await MyService.Logon(username, password, "/EvritroAPI/logon?KeepMeLoggedIn=yes");
            }
            catch (ExpectedExcetpion ee)
            {
                onError(ee);
            }
            catch (Exception)
            {
                onError(new ExpectedUnknown());
            }
            onComplete();
            if(result)
            {
                onSucess();
                AssignTask(UiEvent.LoginSuccess);
            }
        }

        /// <summary>
        /// The steps run in this order: validate, possibly sync the profile, handle success, then
        /// call onComplete in every case. A given onSuccess replaces the default DomainConnected
        /// event.
        /// </summary>
        public async void ValidateDomain(string domainName, int portNumber, Action onComplete , Action<ExpectedExcetpion> onError , Action onSuccess = null)
        {
            bool result;
            try
            {
                result = await MyService.ValidateDomain(domainName, portNumber, "/myprintcenter");
                // The profile is re-synced only if the last sync started more than five minutes
                // ago. A sync three minutes old is kept; one six minutes old triggers
                // SyncProfile(false), which also resets the shared retry counter.
                if (result && _lastProfileSync.AddMinutes(5) < DateTime.Now)
                {
                    SyncProfile(false);
                }
            }
            catch (ExpectedExcetpion ee)
            {
                result = false;
                onError(ee);
            }
            catch (Exception)
            {
                result = false;
                onError(new ExpectedUnknown());
            }
            if (result)
            {
                if (onSuccess != null)
                {
                    onSuccess();
                }
                else
                {
                    AssignTask(UiEvent.DomainConnected);
                }
            }
            onComplete();
        }

        /// <summary>
        /// Resets the retry counter, then starts the background sync. The caller does not wait for
        /// it.
        /// </summary>
        public void SyncProfile(bool reactView)
        {
            connectionRetry = 0;
            SyncProfileTask(reactView);
        }

        /// <summary>
        /// Called when the screen resumes. Without a domain it asks for one. Otherwise it resets
        /// retries and revalidates the domain on a background thread.
        /// </summary>
        public void OnResume()
        {
            if (string.IsNullOrEmpty(DomainName))
            {
                AssignTask(UiEvent.NeedDomain);
                return;
            }
            connectionRetry = 0;
            ValidateDomainTask();
        }
        #endregion


        #region Embed Js, and Css

        private readonly object _cacheJsContentlocker = new object();

        /// <summary>
        /// The lock is held while funcGetRawData runs, so two first calls for the same key read the
        /// asset only once. A factory that throws leaves no entry behind.
        /// </summary>
        private string GetCacheData(string cacheKey, Func<string> funcGetRawData)
        {
            lock (_cacheJsContentlocker)
            {
                string cachedData;
                if (_cacheJsContent.ContainsKey(cacheKey))
                {
                    cachedData = _cacheJsContent[cacheKey];
                }
                else
                {
                    cachedData = funcGetRawData();
                    _cacheJsContent.Add(cacheKey, cachedData);
                }
                return cachedData;
            }
        }

        #region Overlyaer controls
        /// <summary>
        /// Overlay keys currently showing; AddLoadingThread keeps each key in the list at most
        /// once.
        /// </summary>
        private readonly List<OverlayType> _overlayTypeLoaded = new List<OverlayType>();
        private readonly object _overlayTypeLoadedLock = new object();

        /// <summary>
        /// UploadFile replaces this source per upload, and TryCancelRequest cancels it.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// The overlay is hidden only when no key remains. If both Web and FileUpload are shown,
        /// hiding FileUpload keeps the overlay up until Web is removed too.
        /// </summary>
        public void HideOverLayer(OverlayType loadingKey)
        {
            RemoveLoadingThread(loadingKey);
            if (_overlayTypeLoaded.Count == 0)
            {
                TryUi(u => u.HideOverlay());
            }
        }

        /// <summary>
        /// Until this is called, every TryUi call is dropped. A new operator receives all events
        /// raised after it is set.
        /// </summary>
        public void SetOperator(IOperator uiOperator)
        {
            _currentOperator = uiOperator;
        }

        /// <summary>
        /// Prepare to start web view with url.
        /// </summary> 
        /// <param name="url">Target url.</param>
        public void RenderWebView(string url)
        {
            if (_currentOperator != null)
            {
                _currentOperator.RenderWebView(url);
            }
        }

        public void InjectJs(JsType jsType)
        {
            if (_currentOperator != null)
            {
                _currentOperator.InjectJs(jsType);
            }
        }       

		/// <summary>
		/// Only the first show of a key reaches the UI; repeat calls while the key is active do
		/// nothing. Web uses a solid background with no cancel button, while FileUpload uses a
		/// plain background with a cancel button.
		/// </summary>
		public void ShowOverlayer(OverlayType loadingKey)
        {
            if (AddLoadingThread(loadingKey))
            {
                switch (loadingKey)
                {
                    case OverlayType.Web:
                        ShowOverLayerWithLoading("", true);
                        break;
                    case OverlayType.FileUpload:
                        ShowOverLayerWithLoading("", cancelButtonVisible: true);
                        break;
                }
            }
        }


        #endregion

        #region Private methods
        /// <summary>
        /// Settings are synced, then client text, in that order. ReactView is raised only after
        /// both finish without an exception.
        /// </summary>
        private void SyncProfileTask(bool reactView)
        {
            new Thread(async () =>
            {
                try
                {
                    // A call within one second of the last start is ignored.
                    if (_lastProfileSync.AddSeconds(1) < DateTime.Now)
                    {
                        // The timestamp is set before the requests, so a sync that fails for good
                        // still counts for the one- and five-minute guards.
                        _lastProfileSync = DateTime.Now;
                        await MyService.SyncServerSettingsToUserProfile("/EvritroAPI/settings");
                        await MyService.SyncServerTextToUserProfile("/EvritroAPI/client/text?jsVariable=TelvaRioCenterText");
                        if (reactView)
                        {
                            AssignTask(UiEvent.ReactView);
                        }
                    }
                }
                catch (Exception)
                {
                    // A failure retries after 500 ms until the counter reaches MAXRETRY. After
                    // that the sync stops without telling the UI.
                    if (connectionRetry < MAXRETRY)
                    {
                        connectionRetry++;
                        // A retry is no second sync, so the one-second guard must let it through.
                        _lastProfileSync = DateTime.MinValue;
                        Thread.Sleep(500);
                        SyncProfileTask(reactView);
                    }
                }
            }).Start();
        }

        /// <summary>
        /// Returns true only when the key was not already present. ShowOverlayer uses that to show
        /// the overlay once per key.
        /// </summary>
        private bool AddLoadingThread(OverlayType key)
        {
            lock (_overlayTypeLoadedLock)
            {
                if (!_overlayTypeLoaded.Contains(key))
                {
                    _overlayTypeLoaded.Add(key);
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Maps a message type to a predefined error for its title and text. Both timeout types use
        /// the request-timeout error. Without an action the dialog has no button. With one it gets
        /// a single button whose empty title becomes "Ok" through MessageButton.
        /// </summary>
        public void ShowOverLayerMessage(MessageType messageType, Action action = null, string buttonTitle = "")
        {
            ExpectedExcetpion error = null;
            switch (messageType)
            {
                case MessageType.NetworkError:
                    error = new ExpectedNetworkDisconnected();
                    break;
                case MessageType.ConnectingTimout:
                    error = new ExpectedRequestTimeOut();
                    break;
                case MessageType.PaymentGatementTimeout:
                    error = new ExpectedRequestTimeOut();
                    break;
                case MessageType.UnknownError:
                    error = new ExpectedUnknown();
                    break;
            }
            if (error != null)
            {
                if (action == null)
                {
                    TryUi(u => u.ShowMessageDialogWithoutButton(error.Title, error.Message));
                }
                else
                {
                    TryUi(u => u.ShowMessageDialog(error.Title, error.Message, new MessageButton()
                    {
                        Action = action,
                        Title = buttonTitle
                    }, null));
                }
            }
        }

        public void HideMessageDialog()
        {
            TryUi(u => u.HideMessageDialog());
        }

        private void RemoveLoadingThread(OverlayType key)
        {
            lock (_overlayTypeLoadedLock)
            {
                if (_overlayTypeLoaded.Contains(key))
                {
                    _overlayTypeLoaded.Remove(key);
                }
            }
        }

        private void ClearLoadingThread()
        {
            lock (_overlayTypeLoadedLock)
            {
                // The field is readonly and initialized, so this test is always true.
                if (_overlayTypeLoaded != null)
                {
                    _overlayTypeLoaded.Clear();
                }
            }
        }

        /// <summary>
        /// Each auth token is set as a cookie for the endpoint host, using the cookie's string
        /// form.
        /// </summary>
        private void AssignCookies()
        {
            if (MyUserProfile.AuthenticationTokens != null)
            {
                MyUserProfile.AuthenticationTokens.Cast<Cookie>().ForEach(c =>
                {
                    CookieManager.SetCookie(MyUserProfile.EvritroServerEndpoint.Host, c.ToString());
                });
            }
        }
        #endregion
        #region File Upload Start
        /// <summary>
        /// Clears any earlier pending file, then looks for content in this order: the intent's data
        /// URI, the EXTRA_STREAM extra, or, by MIME type, a "data" bitmap (no type), an
        /// EXTRA_STREAM URI (image types) or EXTRA_TEXT (text types). Generated names use the
        /// current tick count. Any exception is shown as an upload error with no callback.
        /// </summary>
        public void SetPendingFileUploadInfo(Intent intent, Context ctx)
        {
            PendingFileUpload = null;
            DoTaskWithJobUploadErrorTry(() =>
            {
                var fileUri = intent.Data;
                
                //https://developer.android.com/reference/android/content/Intent#ACTION_SEND
                if (fileUri == null)
                {
                    //if the file uri is null, try do below steps
                    fileUri = intent.Extras.Get(Intent.ExtraStream) as Android.Net.Uri;
                }
                if (fileUri != null)
                {
                    PendingFileUpload = CreatePendingFileUploadInfo(fileUri, ctx);
                }
                else
                {
                    var contentType = intent.Type;
                    if (string.IsNullOrEmpty(contentType))
                    {
                        var bitmap = (Bitmap)intent.Extras.Get("data");
                        if (bitmap != null)
                        {
                            using (var stream = new MemoryStream())
                            {
                                // A PNG is lossless, so the quality argument of 100 has no effect.
                                bitmap.Compress(Bitmap.CompressFormat.Png, 100, stream);
                                stream.Seek(0, SeekOrigin.Begin);
                                PendingFileUpload = new FileUploadInfo()
                                {
                                    FileName = DateTime.Now.Ticks.ToString() + ".png",
                                    Content = stream.ToArray()
                                };
                            }
                        }

                    }
                    else if (contentType.Contains("image"))
                    {
                        // sometimes, we cannot get the image file from camera, for example, MIUI.
                        // because they don't stream through defaultly.
                        // so, try to get Stream after get bitmap
                        var stream = intent.GetParcelableExtra(Intent.ExtraStream) as Android.Net.Uri;
                        if (stream != null)
                        {
                            PendingFileUpload = CreatePendingFileUploadInfo(stream, ctx);
                        }
                    }
                    else if (contentType.Contains("text"))
                    {
                        var plainText = intent.GetStringExtra(Intent.ExtraText);
                        PendingFileUpload = new FileUploadInfo()
                        {
                            FileName = DateTime.Now.Ticks.ToString() + ".txt",
                            Content = Encoding.UTF8.GetBytes(plainText)
                        };
                    }
                }
            });
        }       

        /// <summary>
        /// When offline, the false assignment re-notifies the UI, and the pending file stays for a
        /// later call. Otherwise the file is either rejected for size or handed to UploadFile. It
        /// is then cleared at once, because UploadFile continues asynchronously.
        /// </summary>
        public void StartPendingUpload(Action finishCallback = null)
        {
            if (!HasInternet)
            {
                HasInternet = false;
                return;
            }
            if (PendingFileUpload != null)
            {
                var fileLength = PendingFileUpload.Content.Length;
                // A 12 MB file with a 10 MB limit shows the size error instead of uploading.
                if (fileLength > MaxUploadSize)
                {

                    var error = new ExpectedFileSizeTooLarge();
                    error.SetMessage(GetFileSizeErrorMessage(fileLength));
                    ShowFileUploadError(error, finishCallback);
                }
                else
                {
                    UploadFile(this.PendingFileUpload.Content, this.PendingFileUpload.FileName, finishCallback);
                }
                PendingFileUpload = null;
            }
        }

        /// <summary>
        /// Uploads with the profile's default finishing options. On completion it clears any
        /// pending file and runs the callback. On error it shows a dialog whose OK button runs
        /// finishCallback, or the default button when there is none.
        /// </summary>
        private void UploadFile(byte[] fileContent, string fileName, Action finishCallback = null)
        {
            var jobUploadFinishingOptions = new PrintJobUploadFinishingOptions()
            {
                FinishingOptions = MyUserProfile.DefaultFinishingOptionsForUpload
            };
            this.UploadFile(fileContent, fileName, jobUploadFinishingOptions, () =>
            {
                if (PendingFileUpload != null)
                {
                    PendingFileUpload = null;
                }
                finishCallback?.Invoke();
            },
            (error) =>
            {
                this.ShowFileUploadError(error, finishCallback);
            });
        }


        /// <summary>
        /// Known upload errors are shown as they are. Any other exception becomes the unknown-error
        /// dialog.
        /// </summary>
        private void DoTaskWithJobUploadErrorTry(Action task)
        {
            try
            {
                task();
            }
            catch (Exception ex)
            {
                if (ex is ExpectedExcetpion)
                {
                    ShowFileUploadError((ExpectedExcetpion)ex);
                }
                else
                {
                    ShowFileUploadError(new ExpectedUnknown());
                }
            }
        }

        private void ShowOverLayerWithLoading(string title, bool solidBg = false, bool cancelButtonVisible = false)
        {
            TryUi(u => u.ShowOverLayer(title, solidBg, cancelButtonVisible));
        }

        /// <summary>
        /// Reads a URI's whole content into memory. A "Permission Denial" while resolving the path
        /// gives ExpectedUnknown. Any other resolution failure leaves the path empty, which gives
        /// ExpectedFileNotFound.
        /// </summary>
        private FileUploadInfo CreatePendingFileUploadInfo(Android.Net.Uri fileUri, Context ctx)
        {
            var filePath = "";
            string fileName;
            Stream fileStream;
            try
            {
                filePath = FilePathUtility.GetUriRealPath(ctx, fileUri);
            }
            catch (Exception ex)
            {
                if (ex.ToString().Contains("Permission Denial"))
                {
                    throw new ExpectedUnknown();
                }
            }
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ExpectedFileNotFound();
            }
            fileStream = null;
            if (FilePathUtility.IsContentUri(fileUri))
            {
                fileName = filePath;
                // A resolved path "/storage/x/Download/report.pdf" gives the name "report.pdf".
                var last = fileName.LastIndexOf("/");
                if (last > -1)
                {
                    fileName = fileName.Substring(last + 1);
                }

                try
                {
                    fileStream = ctx.ContentResolver.OpenInputStream(fileUri);
                }
                catch (Exception ex)
                {
                    // A "Permission Denial" while opening the stream gives
                    // ExpectedPermissionIssue. Any other open failure leaves the stream null and
                    // ends in ExpectedFileNotFound.
                    if (ex.ToString().Contains("Permission Denial"))
                    {
                        throw new ExpectedPermissionIssue();
                    }
                }

            }
            else
            {
                fileName = System.IO.Path.GetFileName(filePath);
                try
                {
                    // Opens the file read-only with a 1 KB buffer and lets other readers share it.
                    fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read, 1024);
                }
                catch (Exception ex)
                {
                    if (ex.ToString().Contains("Permission Denial"))
                    {
                        throw new ExpectedPermissionIssue();
                    }
                }
            }

            if (fileStream != null)
            {
                var fileInfo = new FileUploadInfo()
                {
                    FileName = fileName
                };
                using (fileStream)
                using (var outputStream = new MemoryStream())
                {
                    fileStream.CopyTo(outputStream);
                    fileInfo.Content = outputStream.ToArray();
                }
                return fileInfo;
            }
            else
            {
                throw new ExpectedFileNotFound();
            }

        }

        /// <summary>
        /// Without a callback the dialog shows its default button. With one, an "Ok" button runs
        /// the callback.
        /// </summary>
        private void ShowFileUploadError(ExpectedExcetpion error, Action callback = null)
        {
            if (callback == null)
            {
                TryUi(u => u.ShowMessageDialogWithDefaultButton(error.Title, error.Message));
            }
            else
            {
                TryUi(u => u.ShowMessageDialog(error.Title, error.Message, new MessageButton()
                {
                    Action = callback,
                    Title = "Ok"
                }, null));
            }
        }

        /// <summary>
        /// Creates a fresh cancellation source so TryCancelRequest targets this upload, and shows
        /// the upload overlay while progress updates its text. A cancellation is not an error, so
        /// only onComplete runs. An auth error logs out and skips both callbacks. Any other error
        /// runs onComplete, then onError.
        /// </summary>
        private async void UploadFile(byte[] fileContent, string fileName, PrintJobUploadFinishingOptions finishingOptions, Action onComplete, Action<ExpectedExcetpion> onError)
        {
            _cancellationTokenSource = new CancellationTokenSource();
            ExpectedExcetpion error = null;
            var printJobUri = $"/EvritroAPI/{MyUserProfile.User.UserUri}/printjobs";
            ShowOverlayer(OverlayType.FileUpload);
            try
            {
                await MyService.UploadDocument(fileContent, fileName, finishingOptions, (transfered, total) => 
                {
                    // 512 of 2048 bytes gives 0.25, shown with the "P" format as a percentage in
                    // the current culture, for example "25.00 %".
                    var progress = decimal.Divide(transfered, total).ToString("P");
                    var transferString = Utility.GetFileSizeString(transfered);
                    var totalString = Utility.GetFileSizeString(total);
                    // The cancel button shows only while bytes remain. At 100% it is hidden while
                    // the upload call finishes.
                    if(transfered < total)
                    {
                        ShowOverLayerWithLoading($"{transferString} ({totalString}) " + progress, false , true);
                    }
                    else
                    {
                        ShowOverLayerWithLoading($"{transferString} ({totalString}) " + progress, false);
                    }
                }, _cancellationTokenSource.Token , printJobUri);
            }
            catch (ExpectedExcetpion ee)
            {
                error = ee;
            }
            catch (Android.OS.OperationCanceledException)
            {
            }
            catch (System.OperationCanceledException)
            {
            }
            catch (IOException)
            {
                error = new ExpectedFileCannotOpen();
            }
            catch (Exception)
            {
                error = new ExpectedUnknown();
            }

            HideOverLayer(OverlayType.FileUpload);
            if (error != null)
            {
                if (error is ExpectedAuthdicationNeeded)
                {
                    Logout();
                }
                else
                {
                    onComplete();
                    onError(error);
                }
            }
            else
            {
                onComplete();
            }
        }

        /// <summary>
        /// Returns an empty message when the profile has no size-error template. Otherwise both
        /// sizes are put into the template.
        /// </summary>
        private string GetFileSizeErrorMessage(long fileLength)
        {
            var fileSizeOuputInfo = new FileSizeInfo();
            if (!string.IsNullOrEmpty(MaxUploadSizeErrorMessage))
            {
                fileSizeOuputInfo.ErrorMessageTemplate = MaxUploadSizeErrorMessage;
                fileSizeOuputInfo.ActualFileSize = Utility.GetFileSizeString(fileLength);
                fileSizeOuputInfo.MaxFileSize = Utility.GetFileSizeString(MaxUploadSize);
                return fileSizeOuputInfo.ToString() ;
            }
            return "";
        }
        #endregion File Upload End

        #region Validattion

        /// <summary>
        /// Runs ValidateDomain from a new thread. A failure retries after 500 ms until the shared
        /// counter reaches MAXRETRY. After that a dialog offers Retry, which goes through OnResume
        /// and so resets the counter, or Config, which asks for a domain. On success the UI gets
        /// CacheAuthenticated or NeedLogin.
        /// </summary>
        private void ValidateDomainTask()
        {
            new Thread(() =>
            {
                ValidateDomain(DomainName, DomainPort, () =>
                {

                }, k =>
                {
                    if (connectionRetry < MAXRETRY)
                    {
                        connectionRetry++;
                        Thread.Sleep(500);
                        ValidateDomainTask();
                    }
                    else
                    {
                        TryUi(u => u.ShowMessageDialog(k.Title, k.Message, new MessageButton()
                        {
                            Title = "Retry",
                            Action = () =>
                            {
                                HideMessageDialog();
                                OnResume();
                            }
                        }, new MessageButton()
                        {
                            Title = "Config",
                            Action = () =>
                            {
                                HideMessageDialog();
                                AssignTask(UiEvent.NeedDomain);
                            }
                        }
                        ));
                    }
                }, () =>
                {
                    AssignTask(IsAuthenticated ? UiEvent.CacheAuthenticated : UiEvent.NeedLogin);
                });
            }).Start();
        }
        #endregion

        #endregion

        #region Triger Action
        /// <summary>
        /// Routes an event to the operator's DoTask. It is dropped when no operator is set.
        /// </summary>
        public void AssignTask(UiEvent task)
        {
            TryUi(u => u.DoTask(task));
        }

        #endregion

        #region Private methods
        /// <summary>
        /// Try to do somethinng of UI.
        /// </summary>
        /// <param name="action"></param>
        private void TryUi(Action<IOperator> action)
        {
            // When no operator is set the action is skipped. An exception from the UI is written
            // to the debug log and not rethrown.
            if (_currentOperator != null)
            {
                try
                {
                    action(_currentOperator);
                }
                catch (Exception ex)
                {
                    Android.Util.Log.Debug("", ex.Message);
                }
            }
        }
        #endregion

        /// <summary>
        /// MinValue means no sync has run, so both the one-second and the five-minute checks pass
        /// on the first call.
        /// </summary>
        private DateTime _lastProfileSync = DateTime.MinValue;

        /// <summary>
        /// Turns a server template with {DocumentSize} and {DocumentSizeLimit} into a format
        /// string. "File {DocumentSize} exceeds {DocumentSizeLimit}" with "12 MB" and "10 MB" gives
        /// "File 12 MB exceeds 10 MB".
        /// </summary>
        private class FileSizeInfo
        {
            private string _errorMessageTemplate;

            public string ActualFileSize { private get; set; }

            public string ErrorMessageTemplate
            {
                private get
                {
                    if (string.IsNullOrEmpty(_errorMessageTemplate))
                    {
                        // The fallback text has no placeholders, so string.Format returns it
                        // unchanged.
                        _errorMessageTemplate = "ExpectedFileSizeTooLarge";
                    }
                    return _errorMessageTemplate;
                }
                set
                {
                    _errorMessageTemplate = value;
                    if (!string.IsNullOrEmpty(_errorMessageTemplate))
                    {
                        _errorMessageTemplate = _errorMessageTemplate.Replace("{DocumentSize}", "{0}").Replace("{DocumentSizeLimit}", "{1}");
                    }
                }
            }

            public string MaxFileSize { private get; set; }

            public override string ToString()
            {
                return string.Format(ErrorMessageTemplate, ActualFileSize, MaxFileSize);
            }
        }
    }
}
