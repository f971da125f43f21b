// Stand-in for the ModernHttpClient variant the service layer was written against (not served by NuGet).
// The handlers run over .NET's own HttpClientHandler; a non-success reply is raised as a WebException
// whose Response is an HttpWebResponse carrying the status, the form the service layer's catch blocks read.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace ModernHttpClient
{
    public class CommonHttphandler : HttpClientHandler
    {
        private Action<long, long> _progress;

        /// <summary>Reports the bytes of the request body sent so far and the total.</summary>
        public void RegisterForProgress(Action<long, long> progress)
        {
            _progress = progress;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (!Android.Host.Device.Online)
                throw new HttpRequestException("Unable to resolve host \"" + request.RequestUri?.Host + "\": no network");
            if (_progress != null && request.Content != null)
            {
                var original = request.Content;
                var body = await original.ReadAsByteArrayAsync(cancellationToken);
                var counted = new ProgressContent(body, _progress);
                foreach (var header in original.Headers)
                    counted.Headers.TryAddWithoutValidation(header.Key, header.Value);
                request.Content = counted;
            }
            Android.Host.Device.Busy(1);
            try
            {
                var response = await base.SendAsync(request, cancellationToken);
                if (!response.IsSuccessStatusCode)
                {
                    throw new WebException($"The remote server returned an error: ({(int)response.StatusCode}) {response.ReasonPhrase}.",
                        null, WebExceptionStatus.ProtocolError, ToWebResponse(response));
                }
                return response;
            }
            finally
            {
                Android.Host.Device.Busy(-1);
            }
        }

        /// <summary>.NET's own HttpWebResponse over the reply, made through its internal constructor.</summary>
        private static HttpWebResponse ToWebResponse(HttpResponseMessage response)
        {
            return (HttpWebResponse)Activator.CreateInstance(typeof(HttpWebResponse), BindingFlags.NonPublic | BindingFlags.Instance, null,
                new object[] { response, response.RequestMessage?.RequestUri, null }, null);
        }

        private sealed class ProgressContent : HttpContent
        {
            private const int ChunkSize = 16 * 1024;
            private readonly byte[] _body;
            private readonly Action<long, long> _progress;

            public ProgressContent(byte[] body, Action<long, long> progress)
            {
                _body = body;
                _progress = progress;
            }

            protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
            {
                long sent = 0;
                while (sent < _body.Length)
                {
                    var count = (int)Math.Min(ChunkSize, _body.Length - sent);
                    await stream.WriteAsync(_body, (int)sent, count);
                    sent += count;
                    _progress(sent, _body.Length);
                }
            }

            protected override bool TryComputeLength(out long length)
            {
                length = _body.Length;
                return true;
            }
        }
    }

    public class NativeMessageHandler : CommonHttphandler
    {
        /// <summary>
        /// Both arguments are ignored here; in ModernHttpClient they turn on throwing when a
        /// captive network redirects the request and the handler's own SSL certificate checks.
        /// </summary>
        public NativeMessageHandler(bool throwOnCaptiveNetwork, bool customSSLVerification)
        {
        }
    }

    public class OldNativeMessageHandler : CommonHttphandler
    {
        public OldNativeMessageHandler(bool throwOnCaptiveNetwork, bool customSSLVerification)
        {
        }
    }

    /// <summary>The platform cookie store that native handlers share.</summary>
    public class NativeCookieHandler
    {
        /// <summary>
        /// Cookies set here go into this object's own container, which no handler reads;
        /// ModernHttpClient's NativeCookieHandler puts them in the platform's shared cookie store.
        /// </summary>
        private readonly CookieContainer _store = new CookieContainer();

        public void SetCookies(IEnumerable<Cookie> cookies)
        {
            foreach (var cookie in cookies)
                _store.Add(cookie);
        }
    }
}
