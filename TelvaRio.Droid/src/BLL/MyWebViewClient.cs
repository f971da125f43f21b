/*
 * Passes WebView client events on to three delegates that the owner supplies. Page start and page
 * finish both go to one loading delegate, marked by a true or false flag. Load errors and SSL
 * errors go to an error handler. Navigation decisions go to an override function.
 */
using System;
using Android.App;
using Android.Graphics;
using Android.Net.Http;
using Android.Webkit;

namespace TelvaRio.Droid.BLL
{
    public class MyWebViewClient : WebViewClient
    {
        private readonly Action<ClientError> _onErrorHandler;
        private readonly Action<bool, string, string> _onPageLoadingDelegate;
        private readonly Func<WebView, string, bool> _overrideUrlLoading;

        public MyWebViewClient(Action<bool, string, string> onPageLoadingDelegate,
            Func<WebView, string, bool> overrideUrlLoading, Action<ClientError> onErrorHandler)
        {
            _onPageLoadingDelegate = onPageLoadingDelegate;
            _onErrorHandler = onErrorHandler;
            _overrideUrlLoading = overrideUrlLoading;
        }

        public override void OnPageFinished(WebView view, string url)
        {
            // Passes false for a finished page. The view's OriginalUrl goes along so the owner can
            // compare it with the URL being loaded.
            _onPageLoadingDelegate(false, url, view.OriginalUrl);
        }

        public override void OnPageStarted(WebView view, string url, Bitmap favicon)
        {
            _onPageLoadingDelegate(true, url, view.OriginalUrl);
        }

        [Obsolete("deprecated")]
        public override void OnReceivedError(WebView view, ClientError errorCode, string description,
            string failingUrl)
        {
            _onErrorHandler(errorCode);
        }

        public override void OnReceivedSslError(WebView view, SslErrorHandler handler, SslError error)
        {
            // Cancels the request instead of proceeding, so the page does not load over that
            // connection. The owner is then told about the failure as FailedSslHandshake.
            handler.Cancel();
            _onErrorHandler(ClientError.FailedSslHandshake);
        }

        public override bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            // Returns whatever the owner's function decides; true keeps the WebView from loading
            // the URL itself.
            return _overrideUrlLoading.Invoke(view, url);
        }
    }
}
