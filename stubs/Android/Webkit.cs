// Stand-in for Mono.Android's Android.Webkit: a web view that fetches pages over HTTP with the cookie
// manager's cookies and its user agent, tells its WebViewClient as Android does, and runs the page's
// inline scripts and then the javascript: urls it is given in one Jint engine for the page (no DOM;
// window.location navigates, as in a browser).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using Android.Content;
using Android.Graphics;
using Android.Host;
using Android.Views;

namespace Android.Webkit
{
    public enum ClientError
    {
        Unknown = -1,
        HostLookup = -2,
        Connect = -6,
        Timeout = -8,
        FailedSslHandshake = -11
    }

    public enum CacheModes
    {
        Default = -1,
        CacheElseNetwork = 1,
        NoCache = 2
    }

    public interface IValueCallback
    {
        void OnReceiveValue(object value);
    }

    public class SslErrorHandler
    {
        /// <summary>
        /// Neither call has any effect in this stub; on Android, Cancel stops the load and Proceed
        /// continues it despite the certificate error.
        /// </summary>
        public void Cancel()
        {
        }

        public void Proceed()
        {
        }
    }

    public class WebViewClient
    {
        public virtual void OnPageStarted(WebView view, string url, Bitmap favicon)
        {
        }

        public virtual void OnPageFinished(WebView view, string url)
        {
        }

        [Obsolete("deprecated")]
        public virtual void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl)
        {
        }

        public virtual void OnReceivedSslError(WebView view, SslErrorHandler handler, Net.Http.SslError error)
        {
            handler.Cancel();
        }

        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
    }

    public class WebChromeClient
    {
    }

    public class WebSettings
    {
        public enum RenderPriority
        {
            Normal,
            High,
            Low
        }

        public enum PluginState
        {
            On,
            OnDemand,
            Off
        }

        public bool SaveFormData { get; set; }
        public bool SavePassword { get; set; }
        public bool JavaScriptEnabled { get; set; }
        public bool AllowFileAccess { get; set; }
        public bool DomStorageEnabled { get; set; }
        public int TextZoom { get; set; } = 100;
        public CacheModes CacheMode { get; set; }
        public string UserAgentString { get; set; } = "Mozilla/5.0 (Linux; Android 9; Stand-in) AppleWebKit/537.36 (KHTML, like Gecko) Version/4.0 Mobile";

        public void SetSupportMultipleWindows(bool support)
        {
        }

        public void SetRenderPriority(RenderPriority priority)
        {
        }

        public void SetPluginState(PluginState state)
        {
        }
    }

    public class CookieManager
    {
        private readonly Dictionary<string, Dictionary<string, string>> _cookies = new Dictionary<string, Dictionary<string, string>>();

        public static CookieManager Instance { get; } = new CookieManager();

        private static string Host(string url)
        {
            return System.Uri.TryCreate(url, UriKind.Absolute, out var uri) && uri.Host.Length > 0 ? uri.Host : url.Split('/')[0].Split(':')[0];
        }

        /// <summary>Keeps the name=value pair of a Set-Cookie style value for the url's host.</summary>
        public void SetCookie(string url, string value)
        {
            // Only the host and the name=value pair are kept: Domain, Path, Expires and other
            // attributes are dropped here, which Android honours.
            var pair = value.Split(';')[0];
            var equals = pair.IndexOf('=');
            if (equals <= 0) return;
            lock (_cookies)
            {
                var host = Host(url);
                if (!_cookies.TryGetValue(host, out var jar)) _cookies[host] = jar = new Dictionary<string, string>();
                jar[pair.Substring(0, equals).Trim()] = pair.Substring(equals + 1).Trim();
            }
        }

        public string GetCookie(string url)
        {
            lock (_cookies)
            {
                return _cookies.TryGetValue(Host(url), out var jar) && jar.Count > 0
                    ? string.Join("; ", jar.Select(c => c.Key + "=" + c.Value))
                    : null;
            }
        }

        public void RemoveAllCookies(IValueCallback callback)
        {
            lock (_cookies) _cookies.Clear();
            callback?.OnReceiveValue(true);
        }

        public void RemoveAllCookie() => RemoveAllCookies(null);

        /// <summary>
        /// Every cookie is removed here, unlike Android, which removes only cookies without an
        /// expiry.
        /// </summary>
        public void RemoveSessionCookie() => RemoveAllCookies(null);

        /// <summary>
        /// Cookies live only in memory here, so Flush has nothing to write, unlike Android, which
        /// stores them on disk.
        /// </summary>
        public void Flush()
        {
        }
    }

    public class CookieSyncManager
    {
        public static CookieSyncManager CreateInstance(Context context) => new CookieSyncManager();

        public void StartSync()
        {
        }

        public void Sync()
        {
        }

        public void StopSync()
        {
        }
    }

    public class WebView : View
    {
        private static readonly HttpClient Http = new HttpClient(new HttpClientHandler { UseCookies = false });
        private WebViewClient _client;
        private CancellationTokenSource _loading = new CancellationTokenSource();
        private Jint.Engine _page;
        private bool _destroyed;

        public WebView(Context context) : base(context)
        {
            Device.Current.WebViewCreated(this);
        }

        public WebSettings Settings { get; } = new WebSettings();

        public string Url { get; private set; }

        public string OriginalUrl { get; private set; }

        public string Title { get; private set; }

        public int StatusCode { get; private set; }

        /// <summary>The javascript: urls run in the page, newest last.</summary>
        public List<string> Scripts { get; } = new List<string>();

        public bool IsDestroyed => _destroyed;

        public void SetWebViewClient(WebViewClient client) => _client = client;

        public void SetWebChromeClient(WebChromeClient client)
        {
        }

        public void SetLayerType(LayerType layerType, Paint paint)
        {
        }

        public void LoadUrl(string url)
        {
            if (_destroyed) return;
            // Scripts run whatever Settings.JavaScriptEnabled says, unlike Android, which runs
            // none while it is false.
            if (url.StartsWith("javascript:", StringComparison.Ordinal))
            {
                Scripts.Add(url);
                Device.Current.Post(() => RunScript(url.Substring("javascript:".Length)));
                return;
            }
            _loading.Cancel();
            _loading = new CancellationTokenSource();
            var token = _loading.Token;
            Url = url;
            // Redirects that HttpClient follows never change Url here, so Url and OriginalUrl stay
            // the requested url, where Android's Url gives the final page.
            OriginalUrl = url;
            Title = null;
            StatusCode = 0;
            Scripts.Clear();
            Device.Current.Post(() => { if (!_destroyed) _client?.OnPageStarted(this, url, null); });
            Device.Current.Background(async () =>
            {
                string failure = null;
                var pageScripts = new List<string>();
                var error = ClientError.Unknown;
                try
                {
                    if (!Device.Online) throw new HttpRequestException("net::ERR_INTERNET_DISCONNECTED", null);
                    using var request = new HttpRequestMessage(HttpMethod.Get, url);
                    request.Headers.TryAddWithoutValidation("User-Agent", Settings.UserAgentString);
                    var cookies = CookieManager.Instance.GetCookie(url);
                    if (cookies != null) request.Headers.TryAddWithoutValidation("Cookie", cookies);
                    using var response = await Http.SendAsync(request, token);
                    if (response.Headers.TryGetValues("Set-Cookie", out var setCookies))
                        foreach (var setCookie in setCookies) CookieManager.Instance.SetCookie(url, setCookie);
                    var html = await response.Content.ReadAsStringAsync(token);
                    var title = Regex.Match(html, "<title>(.*?)</title>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                    Title = title.Success ? WebUtility.HtmlDecode(title.Groups[1].Value.Trim()) : null;
                    StatusCode = (int)response.StatusCode;
                    // Scripts with a src attribute are neither fetched nor run here, unlike
                    // Android, which loads and runs them in page order.
                    pageScripts.AddRange(Regex.Matches(html, @"<script(?![^>]*\bsrc=)[^>]*>(.*?)</script>", RegexOptions.Singleline | RegexOptions.IgnoreCase).Select(m => m.Groups[1].Value));
                }
                catch (OperationCanceledException) when (token.IsCancellationRequested)
                {
                    return;
                }
                catch (Exception ex)
                {
                    failure = ex.Message;
                    // Any failure other than a socket error, timeouts included, is reported as
                    // HostLookup here, where Android reports a code matching the cause.
                    error = ex is HttpRequestException { InnerException: System.Net.Sockets.SocketException } ? ClientError.Connect : ClientError.HostLookup;
                }
                Device.Current.Post(() =>
                {
                    if (_destroyed || token.IsCancellationRequested) return;
                    if (failure != null) _client?.OnReceivedError(this, error, failure, url);
                    _page = null;
                    foreach (var script in pageScripts) RunScript(script);
                    _client?.OnPageFinished(this, url);
                });
            });
        }

        /// <summary>A navigation the page makes itself: the client may take it over first.</summary>
        public void Navigate(string url)
        {
            if (_destroyed) return;
            if (_client == null || !_client.ShouldOverrideUrlLoading(this, url)) LoadUrl(url);
        }

        private void RunScript(string script)
        {
            if (_destroyed) return;
            if (_page == null)
            {
                var location = new PageLocation(this);
                _page = new Jint.Engine().SetValue("location", location).SetValue("window", new { location });
            }
            try
            {
                _page.Execute(script);
            }
            catch (Exception ex)
            {
                Util.Log.Warn("chromium", "Uncaught " + ex.Message + " in " + script);
            }
        }

        public void Reload()
        {
            if (Url != null) LoadUrl(Url);
        }

        public void StopLoading() => _loading.Cancel();

        public void OnPause()
        {
        }

        public void OnResume()
        {
        }

        public void PauseTimers()
        {
        }

        public void ResumeTimers()
        {
        }

        public void ClearCache(bool includeDiskFiles)
        {
        }

        public void Destroy()
        {
            _loading.Cancel();
            _destroyed = true;
        }

        /// <summary>The page's window.location: reading gives the page's url, setting it navigates.</summary>
        public sealed class PageLocation
        {
            private readonly WebView _view;

            internal PageLocation(WebView view)
            {
                _view = view;
            }

            public string href
            {
                get => _view.Url;
                set => _view.Navigate(value);
            }

            public override string ToString() => _view.Url;
        }
    }
}
