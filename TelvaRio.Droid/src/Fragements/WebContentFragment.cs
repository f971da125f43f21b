/*
 * Hosts the app's web content in a WebView that Render rebuilds each time and Clear tears down.
 * MyWebViewClient sends page start and finish to OnWebLoading and navigation to
 * ShouldOverrideUrlLoading. Both of these check IsUrlAction, where URLs containing delegate
 * markers act as commands to HouseKeeper, and ReConstructPpcUrl, which replaces print-center URLs
 * with their authenticated form. Starting a page shows the web overlay, and completeLoadDelegate
 * hides it after a short delay. Site-specific scripts are injected on both start and finish. Three
 * token sources hold the delayed actions so they can be cancelled.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using TelvaRio.Droid.BLL;

namespace TelvaRio.Droid.Fragements
{
    public class WebContentFragment : BaseFragment
    {
        /// <summary>
        /// Delayed hide of the web overlay, set by EndWebLoading.
        /// </summary>
        private CancellationTokenSource _pendingCompleteLoadTask;
        /// <summary>
        /// Delayed script injection, set by InjectJsLater. CancelTasks called with no arguments
        /// leaves this one alone.
        /// </summary>
        private CancellationTokenSource _pendingJsTask;

        /// <summary>
        /// Delayed RenderWebView call for result URLs from another host, set in IsUrlAction.
        /// </summary>
        private CancellationTokenSource _pendingNewViewTask;

        /// <summary>
        /// One layout object shared by every WebView this fragment creates, so each WebView fills
        /// the holder.
        /// </summary>
        private readonly ViewGroup.LayoutParams _fillLayout =
            new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);

        private RelativeLayout _mWebviewHolder;
        private WebView _mWebView;

        public WebContentFragment() : base(Resource.Layout.FragmentWebContent)
        {
        }

        public void Clear()
        {
            // Cancels the pending overlay hide and the pending new-view render before the view is
            // removed.
            CancelTasks();

            if (_mWebView != null)
            {
                // Detaches the view before stopping and destroying it. Setting both clients to
                // null means late callbacks from the old view no longer reach this fragment.
                // PauseTimers pauses timers for every WebView in the process, which is why
                // CreateWebView resumes them afterwards.
                _mWebviewHolder.RemoveAllViews();
                _mWebView.StopLoading();
                _mWebView.OnPause();
                _mWebView.PauseTimers();
                _mWebView.SetWebChromeClient(null);
                _mWebView.SetWebViewClient(null);
                _mWebView.Destroy();
                _mWebView.Dispose();
                _mWebView = null;
            }
        }

        public void ClearCache()
        {
            if (_mWebView != null)
            {
                _mWebView.ClearCache(true);
            }
            else
            {
                // The WebView cache is shared across the app, so a temporary instance can clear it
                // when no view exists yet.
                new WebView(Application.Context).ClearCache(true);
            }
        }

        public bool GoBack()
        {
            // Returns true when the back press is handled here. That happens when the fragment is
            // visible, a page is loaded and that page is not a print-center page; the default
            // authenticated URL is then rendered again. Otherwise it returns false so the caller
            // can handle the back press.
            if (IsVisible && _mWebView != null && _mWebView.Url != null)
            {
                if (!Hk.IsPpcWeb(_mWebView.Url))
                {
                    Render("");
                    return true;
                }
            }
            return false;
        }

        public void LoadJavascript(string content)
        {
            if (_mWebView != null)
            {
                // The content goes straight to LoadUrl, so it must be a javascript: URL to run as
                // script.
                _mWebView.LoadUrl(content);
            }
        }

        public void LoadQRReleaseCode(string code)
        {
            if (_mWebView != null)
            {
                // Escapes backslashes first and single quotes second, so the code fits inside the
                // single-quoted JS string: a\b becomes a\\b and it's becomes it\'s. In the
                // opposite order, the backslash added before each quote would be doubled and the
                // string would end early. Null is sent as an empty string.
                var safeCode = (code ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
                var js =
                    "javascript:(function(){app.collections.global.set('RequestQRcode', '" +
                    safeCode + "')})()";
                _mWebView.LoadUrl(js);
            }
        }

        public override void OnDestroy()
        {
            // Tears down the WebView before the fragment itself is destroyed.
            Clear();
            base.OnDestroy();
        }

        public override void OnPause()
        {
            base.OnPause();
            if (_mWebView != null)
            {
                // Pauses this view and the process-wide WebView timers while the fragment is
                // paused; OnResume resumes both.
                _mWebView.OnPause();
                _mWebView.PauseTimers();
            }
        }

        public override void OnResume()
        {
            base.OnResume();
            if (_mWebView != null)
            {
                _mWebView.OnResume();
                _mWebView.ResumeTimers();
            }
        }

        public void Reload(WebView view = null)
        {
            if (view == null)
            {
                view = _mWebView;
            }
            // Does nothing when there is neither a view argument nor a current view.
            view?.Reload();
        }

        public void Render(string urlToLoad = "")
        {
            // An empty argument means the authenticated default URL from HouseKeeper. If that is
            // empty too, the method returns and the current view is left unchanged.
            if (string.IsNullOrEmpty(urlToLoad))
            {
                urlToLoad = Hk.GetAuthWebUrl();
            }

            if (string.IsNullOrEmpty(urlToLoad))
            {
                return;
            }

            // The order matters: first the overlay is shown, then a fresh WebView replaces the old
            // one, then the URL is loaded into it.
            StartWebLoading();
            CreateWebView();
            LoadUrl(urlToLoad);
        }

        protected override void CreateViewItems()
        {
            _mWebviewHolder = FindViewById<RelativeLayout>(Resource.Id.WebContainer);
        }

        private void CancelTasks(params CancellationTokenSource[] tasksToCancel)
        {
            // With no arguments, cancels the overlay-hide and new-view sources; otherwise cancels
            // only the sources passed in. Null entries, left by tasks never scheduled, are
            // skipped.
            var tokenSources = new List<CancellationTokenSource>();
            if (tasksToCancel.Length == 0)
            {
                tokenSources.Add(_pendingCompleteLoadTask);
                tokenSources.Add(_pendingNewViewTask);
            }
            else
            {
                tokenSources.AddRange(tasksToCancel);
            }

            tokenSources.ForEach(x =>
            {
                if (x != null) x.Cancel();
            });
        }

        private void CreateWebView()
        {
            // Needs the fragment's View and the holder found in CreateViewItems, so it can only
            // run after OnCreateView. Clear first removes any earlier view.
            Clear();
            _mWebView = new WebView(View.Context) { LayoutParameters = _fillLayout };
            _mWebviewHolder.AddView(_mWebView);

            _mWebView.Settings.SetSupportMultipleWindows(false);
            _mWebView.Settings.SaveFormData = false;
            _mWebView.Settings.SavePassword = false;

            _mWebView.Settings.JavaScriptEnabled = true;
            _mWebView.Settings.AllowFileAccess = true;
            _mWebView.Settings.DomStorageEnabled = true;
            _mWebView.Settings.SetRenderPriority(WebSettings.RenderPriority.High);
            _mWebView.Settings.SetPluginState(WebSettings.PluginState.OnDemand);
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Honeycomb)
            {
                // Uses a software rendering layer on API 11 and later.
                _mWebView.SetLayerType(LayerType.Software, null);
            }
            if (Build.VERSION.SdkInt >= BuildVersionCodes.IceCreamSandwich)
            {
                // Fixes text scaling at 100 percent, so the system font size setting does not
                // resize page text.
                _mWebView.Settings.TextZoom = 100;
            }
            _mWebView.SoundEffectsEnabled = true;


            // Uses cached resources even when they have expired; the network is used only when
            // nothing is cached.
            _mWebView.Settings.CacheMode = CacheModes.CacheElseNetwork;
            // Appends the app name and version to the default user agent, e.g. "... TelvaRio/2.1"
            // when Hk gives those values.
            _mWebView.Settings.UserAgentString += " " + Hk.ApplicationName + "/" + Hk.ApplicationVersion;

            // Sends page start and finish to OnWebLoading, navigation to ShouldOverrideUrlLoading,
            // and errors to the ClientError overload of HandleWebViewError.
            _mWebView.SetWebViewClient(new MyWebViewClient(OnWebLoading, ShouldOverrideUrlLoading,
                HandleWebViewError));

            _mWebView.SetWebChromeClient(new WebChromeClient());
            // Undoes the timer pause that Clear applied above, since that pause covers all
            // WebViews.
            _mWebView.ResumeTimers();
        }

        private void EndWebLoading(int timeout)
        {
            // Schedules a hide only while HouseKeeper reports the web overlay as loading. The hide
            // runs after timeout milliseconds through _pendingCompleteLoadTask: 0 when called for
            // loginDelegate and 100 for completeLoadDelegate.
            if (Hk.IsAnyThreadLoading(OverlayType.Web))
            {
                Utility.FireActionOnce(() => { Hk.HideOverLayer(OverlayType.Web); }, timeout,
                    ref _pendingCompleteLoadTask);
            }
        }

        private JsType GetJsTypeFromUrl(string loadUrl)
        {
            // Lowercases the URL first, so the site checks ignore case. The print-center check
            // comes first, so a print-center URL that also contains "paypal" gives PrintCenter.
            loadUrl = loadUrl.ToLower();
            var result = JsType.Default;
            if (Hk.IsPpcWeb(loadUrl))
            {
                result = JsType.PrintCenter;
            }
            else if (loadUrl.Contains("paypal"))
            {
                result = JsType.PayPal;
            }
            else if (loadUrl.Contains("cybersource"))
            {
                result = JsType.Cybersource;
            }
            return result;
        }

        private void HandleWebViewError(ClientError errorCode)
        {
            // Errors reported while the fragment is paused are dropped. Otherwise a network error
            // message is shown, and its retry action reloads the current view.
            if (!IsPaused)
            {
                Hk.ShowOverLayerMessage(MessageType.NetworkError, () => Reload(), "Try again");
            }
        }

        private void HandleWebViewError(MessageType messageType)
        {
            // Handles errors signalled by delegate URLs; unlike the ClientError overload, it does
            // not check IsPaused.
            Hk.ShowOverLayerMessage(messageType, () => Reload(), "Try again");
        }

        private bool IgnoreUrl(string url)
        {
            // Ignored URLs skip all handling in OnWebLoading. The print-center checks ignore URLs
            // that go on past the hash: ".../myprintcenter/#/orders" is ignored, but
            // ".../myprintcenter/#" itself is not.
            url = url.ToLower();
            if (url.Contains("redirect.asp"))
            {
                return true;
            }
            if (url.Contains("validatecaptcha"))
            {
                return true;
            }
            if (!url.EndsWith("myprintcenter/#") && url.Contains("myprintcenter/#"))
            {
                return true;
            }
            if (!url.EndsWith("myprintcenter/?noheadermode=1#") &&
                url.Contains("myprintcenter/?noheadermode=1#"))
            {
                return true;
            }
            return false;
        }

        private void InjectJsLater(JsType jsType)
        {
            var timeout = 0;
            // These four types are injected 500 ms later through _pendingJsTask; every other type
            // is injected at once.
            if ((jsType == JsType.PayPal) || (jsType == JsType.PrintCenterFixActivity) || (jsType == JsType.fixbug) ||
                (jsType == JsType.Cybersource))
            {
                timeout = 500;
            }
            if (timeout == 0)
            {
                Hk.InjectJs(jsType);
            }
            else
            {
                Utility.FireActionOnce(() => { Hk.InjectJs(jsType); }, timeout, ref _pendingJsTask);
            }
        }

        private bool IsUrlAction(string url, string originalUrl, bool doAction = false)
        {
            // OnWebLoading calls this with doAction false, only to learn whether a URL is a
            // command so page handling can stop. ShouldOverrideUrlLoading calls it with doAction
            // true, and the command is then carried out. The marker checks are case-sensitive, and
            // the first match wins.
            if (url.Contains("fileUploadDelegate"))
            {
                if (doAction)
                {
                    Hk.AssignTask(UiEvent.StartFilePickerIntent);
                }
                return true;
            }
            if (url.Contains("loginDelegate"))
            {
                if (doAction)
                {
                    EndWebLoading(0);
                    Hk.Logout();
                }
                return true;
            }
            if (url.Contains("settingsDelegate"))
            {
                if (doAction)
                {
                    Hk.SyncProfile(true);
                }
                return true;
            }
            if (url.Contains("completeLoadDelegate"))
            {
                if (doAction)
                {
                    var loadingWebsite = GetJsTypeFromUrl(url);
                    // Older API versions get extra scripts. With ApiVersion 3.0.1, a print-center
                    // page gets PrintCenterFixActivity; with 3.0.2 it does not. Default pages get
                    // fixbug when the version is below 4.11.2.
                    if (loadingWebsite == JsType.PrintCenter && Hk.ApiVersion < new Version(3, 0, 2))
                    {
                        InjectJsLater(JsType.PrintCenterFixActivity);
                    }
                    if (loadingWebsite == JsType.Default && Hk.ApiVersion < new Version(4, 11, 2))
                    {
                        InjectJsLater(JsType.fixbug);
                    }
                    // Hides the web overlay 100 ms later.
                    EndWebLoading(100);
                }
                return true;
            }
            if (url.Contains("paymentLoadErrorDelegate"))
            {
                if (doAction)
                {
                    HandleWebViewError(MessageType.PaymentGatementTimeout);
                }
                return true;
            }
            if (url.Contains("loadErrorDelegate"))
            {
                if (doAction)
                {
                    HandleWebViewError(MessageType.ConnectingTimout);
                }
                return true;
            }
            if (url.Contains("community.vendor.example/docs"))
            {
                if (doAction)
                {
                    // Documentation links open in the default browser instead of the WebView.
                    Utility.OpenLinkInDefaultBrowser(url);
                }
                return true;
            }
            if (url.Contains("clickSoundDelegate"))
            {
                if (doAction)
                {
                    PlaySound(MySoundEffect.ButtonClick);
                }
                return true;
            }

            if (url.Contains("keyboardSoundDelegate"))
            {
                if (doAction)
                {
                    PlaySound(MySoundEffect.KeyboardClick);
                }
                return true;
            }

            // A result URL on a different host from the page's original URL is passed to
            // Hk.RenderWebView after 1000 ms. On the same host, the method returns false and the
            // URL loads normally.
            if (url.Contains("result=") && !string.IsNullOrEmpty(originalUrl))
            {
                var newUrl = new Uri(url);
                var oldUrl = new Uri(originalUrl);
                if (newUrl.Host != oldUrl.Host)
                {
                    if (doAction)
                    {
                        Utility.FireActionOnce(() => { Hk.RenderWebView(url); }, 1000, ref _pendingNewViewTask);
                    }
                    return true;
                }
            }
            return false;
        }

        private void LoadUrl(string url, WebView view = null)
        {
            if (view == null)
            {
                view = _mWebView;
            }
            if (view != null)
            {
                // A URL equal to the view's current URL is reloaded instead of being loaded again.
                if (url != view.Url)
                {
                    view.LoadUrl(url);
                }
                else
                {
                    Reload(view);
                }
            }
        }

        private void OnWebLoading(bool isStart, string loadUrl, string originalUrl)
        {
            // Ignored URLs and command URLs stop here, on both start and finish.
            if (IgnoreUrl(loadUrl))
            {
                return;
            }

            if (IsUrlAction(loadUrl, originalUrl))
            {
                return;
            }

            if (isStart)
            {
                // A print-center URL that has an authenticated form is replaced by that form
                // before the overlay is shown or any script is injected.
                var newUrl = ReConstructPpcUrl(loadUrl);
                if (!string.IsNullOrEmpty(newUrl))
                {
                    LoadUrl(newUrl);
                    return;
                }
                StartWebLoading();
                var jsType = GetJsTypeFromUrl(loadUrl);
                InjectJsLater(jsType);
            }
            else
            {
                // Injects scripts again when the page finishes, chosen by the same URL type.
                var jsType = GetJsTypeFromUrl(loadUrl);
                InjectJsLater(jsType);
            }
        }

        private string ReConstructPpcUrl(string url)
        {
            if (Hk.IsPpcWeb(url))
            {
                var queryUrl = Hk.GetAuthWebUrl(url);
                // Returns an empty string when the URL is not a print-center page, or when
                // GetAuthWebUrl gives an empty or unchanged URL. In those cases callers load
                // nothing new.
                if (!string.IsNullOrEmpty(queryUrl) && queryUrl != url)
                {
                    return queryUrl;
                }
            }
            return string.Empty;
        }

        private bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            // Returning true keeps the WebView from loading the URL itself: command URLs are
            // carried out here, and rewritten print-center URLs are loaded here instead. Returning
            // false lets the WebView load the original URL.
            if (IsUrlAction(url, view.OriginalUrl, true))
            {
                return true;
            }

            var newUrl = ReConstructPpcUrl(url);
            if (!string.IsNullOrEmpty(newUrl))
            {
                LoadUrl(newUrl, view);
                return true;
            }
            return false;
        }

        private void StartWebLoading()
        {
            // Shows the web overlay; EndWebLoading hides it later.
            Hk.ShowOverlayer(OverlayType.Web);
        }
    }
}
