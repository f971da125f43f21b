/*
 * Sends JSON and multipart HTTP requests relative to a settable BaseUri on Android, choosing
 * between two native handler types by OS version and carrying cookies from one request to the
 * next. GetAsync, PostAsync and DeleteAsync serialize with Json.NET and pass through
 * ExecuteRawRequestAsync, which returns the body as text or a Stream, or returns the
 * HttpResponseMessage itself. UploadAsync builds a multipart body in its own local function. Each
 * request gets a fresh HttpClient and handler from UsingHttpHandler or OldUsingHttpHandler; both
 * use one lazily built CookieContainer and a static NativeCookieHandler, then write the cookies
 * they received back into that container. BaseUri must be set before any request, since both the
 * client and the cookie lookups use it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TelvaRio.Adaptor.Exceptions;
using TelvaRio.Adaptor.Extensions;
using TelvaRio.Adaptor.Model;
using TelvaRio.Adaptor.Utils;
using ModernHttpClient;

namespace TelvaRio.Adaptor.Services
{
    /// <summary>
    /// Holds the state that lasts across requests: BaseUri, the timeout given to each new
    /// HttpClient, and the cookie container. A new instance starts with no cookies.
    /// </summary>
    internal class WebReqeustHelper
    {
        private const string UserAgent = "User-Agent";
        private const string Connection = "Connection";
        private const string JsonContentType = "application/json";
        /// <summary>
        /// Added to each request unless the caller's headers already contain a User-Agent entry.
        /// </summary>
        private readonly string _applicationUserAgent;

        /// <summary>
        /// Read only when each HttpClient is built, so a change through SetTimeOut applies to later
        /// requests only.
        /// </summary>
        private TimeSpan _httpClientTimeout;

        private CookieContainer _cookieContainer;

        /// <summary>
        /// Static, so every instance pushes its cookies into this one native handler.
        /// </summary>
        private static readonly NativeCookieHandler cookieHandler = new NativeCookieHandler();

        /// <summary>
        /// timeOut is in seconds and is stored as given, without the positive-value check that
        /// SetTimeOut makes.
        /// </summary>
        public WebReqeustHelper(string applicationUserAgent, int timeOut)
        {
            _applicationUserAgent = applicationUserAgent;
            _httpClientTimeout = TimeSpan.FromSeconds(timeOut);
        }

        /// <summary>
        /// Adds the User-Agent and Connection defaults only when they are missing, then copies
        /// every entry into the client's default headers. A dictionary passed in by the caller is
        /// changed in place, so it still holds the added defaults afterwards. Because each request
        /// builds a new HttpClient, the default headers start empty every time.
        /// </summary>
        private void AddUserAgentToHeader(HttpClient httpClient, Dictionary<string, string> headers = null)
        { 
            if (headers == null)
                headers = new Dictionary<string, string>();
            if (!headers.ContainsKey(UserAgent))
                headers.Add(UserAgent, _applicationUserAgent);
            if (!headers.ContainsKey(Connection)) //http.keepalive implicaed by connection
                headers.Add(Connection, "keep-alive"); 
            headers.ForEach(keyvalue => httpClient.DefaultRequestHeaders.Add(keyvalue.Key, keyvalue.Value));
        }

        /// <summary>
        /// Drops one leading slash so the path resolves under BaseUri's own path: with a BaseUri
        /// path of "/api/", "/jobs" would resolve to "/jobs" at the host root, while "jobs"
        /// resolves to "/api/jobs". Only one slash is removed, and a null path throws.
        /// </summary>
        private static string NormalizeRelativePath(string relativePath)
        {
            return relativePath.StartsWith("/") ? relativePath.Substring(1) : relativePath;
        }

        /// <summary>
        /// Null or empty text becomes no body at all, which is how GET requests, sent with
        /// string.Empty, go out without content. Any other text is sent as UTF-8 JSON.
        /// </summary>
        private HttpContent PackagePostData(string postData)
        {
            Logger.TraceDiagnostic("Sending data: {0}", args: new object[] { string.IsNullOrEmpty(postData) ? string.Empty : postData });
            if (string.IsNullOrEmpty(postData))
            {
                return null;
            }
            return new StringContent(postData, Encoding.UTF8, JsonContentType);
        }

        /// <summary>
        /// Only Stream and string are supported; for any other TResp the string result fails the
        /// cast with InvalidCastException. GetAsync, PostAsync and DeleteAsync only reach it with
        /// string or Stream.
        /// </summary>
        private async Task<TResp> ReadResponse<TResp>(HttpContent content)
        {
            TResp responseContent;
            if (typeof(TResp) == typeof(Stream))
            {
                responseContent = (TResp)((object)await content.ReadAsStreamAsync());
            }
            else
            {
                responseContent = (TResp)((object)await content.ReadAsStringAsync());
            }
            return responseContent;
        }

        /// <summary>
        /// A string target is returned unchanged, without JSON parsing, and any other type is
        /// parsed by Json.NET. Every parse failure is replaced by InvalidResponseContentException,
        /// so the original exception is not passed on.
        /// </summary>
        private T DeserializeResponse<T>(string response)
        {
            try
            {
                return typeof(T) == typeof(string) ? (T)((object)response) : JsonConvert.DeserializeObject<T>(response);
            }
            catch
            {
                throw new InvalidResponseContentException();
            }
        }

        /// <summary>
        /// Sends one request and returns the body as a string or Stream, or returns the
        /// HttpResponseMessage itself. For Stream and HttpResponseMessage results the response is
        /// left undisposed and the caller owns it. A non-success status makes
        /// EnsureSuccessStatusCode throw HttpRequestException, which is rethrown unless its message
        /// contains "timeout".
        /// </summary>
        internal async Task<TResp> ExecuteRawRequestAsync<TResp>(string relativePath, HttpMethod method, string postData, CancellationToken cancelToken, Dictionary<string, string> headers = null)
        {
            relativePath = NormalizeRelativePath(relativePath);
            HttpResponseMessage response = null;
            // Declared outside the lambdas so the cancel handlers can return it. It is still
            // default(TResp) there, because it is only assigned after the last await.
            TResp responseContent = default(TResp);
            // API level 21 (Lollipop) and later use NativeMessageHandler; older versions use
            // OldNativeMessageHandler and HTTP/1.0. Apart from that, both branches run the same
            // steps.
            if (global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.Lollipop)
                return await UsingHttpHandler<TResp>(async (httpClient, httpHandler) =>
                {
                    AddUserAgentToHeader(httpClient, headers);
                    try
                    {
                        using (var message = new HttpRequestMessage(method, relativePath) { Content = PackagePostData(postData) })
                        {
                            // ResponseHeadersRead completes as soon as the headers arrive and
                            // leaves the body unread, so a Stream result can be read as it comes
                            // in.
                            response = await httpClient.SendAsync(message,
                                HttpCompletionOption.ResponseHeadersRead,
                                cancelToken);
                            response.EnsureSuccessStatusCode();
                            // The caller receives the live response and must dispose it.
                            if (typeof(TResp) == typeof(HttpResponseMessage))
                                return (TResp)((object)response);
                            responseContent = await ReadResponse<TResp>(response.Content);
                            // A text result is read whole; a stream still needs its response.
                            if (!(responseContent is Stream)) response.Dispose();
                            return responseContent;
                        }
                    }
                    catch (TaskCanceledException)
                    {
                        // HttpClient reports both a caller cancel and its own Timeout as
                        // TaskCanceledException. Only the caller's token tells them apart, as the
                        // exception's token is cancelled by a timeout too.
                        // A caller cancel is not an error: it returns default(TResp), so null for
                        // reference types.
                        if (cancelToken.IsCancellationRequested)
                        {
                            Logger.TraceDiagnostic("Request to {0} was cancelled!", args: new object[] { relativePath });
                            return responseContent;
                        }
                        Logger.TraceDiagnostic("Request to {0} timedout!", args: new object[] { relativePath });
                        throw new ExpectedRequestTimeOut();
                    }
                    catch (Exception ex)
                    {
                        // The match is case-sensitive and looks at the message text only, so a
                        // message with "Timeout" capitalised is rethrown unchanged.
                        if (ex.Message.Contains("timeout"))
                        {
                            throw new ExpectedRequestTimeOut();
                        }
                        throw;
                    }
                });
            // Same steps as the branch above, for Android versions before Lollipop.
            return await OldUsingHttpHandler<TResp>(async (httpClient, httpHandler) =>
            {
                AddUserAgentToHeader(httpClient, headers);
                try
                {
                    using (var message = new HttpRequestMessage(method, relativePath) { Content = PackagePostData(postData) })
                    {
                        // Requests on older Android versions are forced to HTTP/1.0.
                        message.Version = HttpVersion.Version10;
                        response = await httpClient.SendAsync(message,
                            HttpCompletionOption.ResponseHeadersRead,
                            cancelToken);
                        response.EnsureSuccessStatusCode();
                        if (typeof(TResp) == typeof(HttpResponseMessage))
                            return (TResp)((object)response);
                        responseContent = await ReadResponse<TResp>(response.Content);
                        if (!(responseContent is Stream)) response.Dispose();
                        return responseContent;
                    }
                }
                catch (TaskCanceledException)
                {
                    if (cancelToken.IsCancellationRequested)
                    {
                        Logger.TraceDiagnostic("Request to {0} was cancelled!", args: new object[] { relativePath });
                        return responseContent;
                    }
                    Logger.TraceDiagnostic("Request to {0} timedout!", args: new object[] { relativePath });
                    throw new ExpectedRequestTimeOut();
                }
                catch (Exception ex)
                {
                    if (ex.Message.Contains("timeout"))
                    {
                        throw new ExpectedRequestTimeOut();
                    }
                    throw;
                }
            });
        }

        /// <summary>
        /// Stream and HttpResponseMessage results are passed through raw. Any other T is read as
        /// text and deserialized, so a string T gets the body unchanged.
        /// </summary>
        internal async Task<T> GetAsync<T>(string endPointRelativePath, CancellationToken cancelToken, Dictionary<string, string> headers = null)
        {
            if (typeof(T) == typeof(Stream) || typeof(T) == typeof(HttpResponseMessage))
            {
                return await ExecuteRawRequestAsync<T>(endPointRelativePath, HttpMethod.Get, string.Empty, cancelToken, headers);
            }
            var response = await ExecuteRawRequestAsync<string>(endPointRelativePath, HttpMethod.Get, string.Empty, cancelToken, headers);
            return DeserializeResponse<T>(response);
        }

        /// <summary>
        /// data is serialized with Json.NET even when it is null, which gives the text "null", so
        /// PackagePostData still sends a body.
        /// </summary>
        internal async Task<TResp> PostAsync<TResp,T>(string endPointRelativePath, T data, CancellationToken cancelToken, Dictionary<string, string> headers = null)
        {
            if (typeof(TResp) == typeof(Stream) || typeof(TResp) == typeof(HttpResponseMessage))
            {
                return await ExecuteRawRequestAsync<TResp>(endPointRelativePath, HttpMethod.Post, JsonConvert.SerializeObject(data), cancelToken, headers);
            }
            var response = await ExecuteRawRequestAsync<string>(endPointRelativePath, HttpMethod.Post, JsonConvert.SerializeObject(data), cancelToken, headers);
            return DeserializeResponse<TResp>(response);
        }

        /// <summary>
        /// Returns true whenever no exception escapes, including a cancelled request, which yields
        /// a null body rather than an error. The body is read as text and thrown away.
        /// </summary>
        internal async Task<bool> DeleteAsync<T>(string endPointRelativePath, T data, CancellationToken cancelToken, Dictionary<string,string> headers = null)
        {            
            await ExecuteRawRequestAsync<string>(endPointRelativePath, HttpMethod.Delete, JsonConvert.SerializeObject(data), cancelToken, headers);
            return true;
        }

        /// <summary>
        /// Posts a multipart form with a JSON "MetaData" part and a file "Content" part, and hands
        /// progressCallback to the handler. The returned task carries no value: failures surface as
        /// exceptions.
        /// </summary>
        public async Task UploadAsync(string endPointRelativePath, byte[] fileContent, string fileName, string contentType, PrintJobUploadFinishingOptions metaData, Action<long, long> progressCallback, CancellationToken cancelToken)
        {
            endPointRelativePath = NormalizeRelativePath(endPointRelativePath);

            // One local function serves both handler paths, because each handler type passed in
            // converts to CommonHttphandler.
            async Task<HttpResponseMessage> SendUpload(HttpClient client, CommonHttphandler httpHandler)
            {
                // Registered before sending, on the handler created for this upload only.
                httpHandler.RegisterForProgress(progressCallback);
                using (var formDataContent = new MultipartFormDataContent())
                {
                    // A null metaData is serialized as the JSON text "null".
                    var serializedPrintJobPayload = new StringContent(JsonConvert.SerializeObject(metaData), Encoding.UTF8, JsonContentType);
                    serializedPrintJobPayload.Headers.ContentType = new MediaTypeHeaderValue(JsonContentType);
                    serializedPrintJobPayload.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
                    {
                        Name = "MetaData",
                    };
                    formDataContent.Add(serializedPrintJobPayload);
                    using (var fileStreamContent = new ByteArrayContent(fileContent))
                    {
                        fileStreamContent.Headers.ContentType = new MediaTypeHeaderValue(contentType);
                        fileStreamContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
                        {
                            Name = "Content",
                            FileName = fileName
                        };
                        formDataContent.Add(fileStreamContent);
                        this.AddUserAgentToHeader(client);
                        // Builds "name=value; " pairs from the current cookies: cookies a=1 and
                        // b=2 give "a=1; b=2; ", with a trailing separator. With no cookies, the
                        // Cookie header is added with an empty value.
                        var cookiestring = "";
                        this.Cookies.Cast<Cookie>().ForEach(x => cookiestring += string.Format("{0}={1}; ", x.Name,x.Value));
                        client.DefaultRequestHeaders.Add("Cookie", cookiestring);

                        using (var multipartContent = new HttpRequestMessage(HttpMethod.Post, endPointRelativePath) { Content = formDataContent })
                        {
                            // The returned message only signals success: it is disposed when the
                            // using block ends, and UploadAsync ignores the result.
                            try
                            {
                                // A refused upload raises HttpRequestException with its status.
                                using (var response = await client.SendAsync(multipartContent, cancelToken))
                                    return response.EnsureSuccessStatusCode();
                            }
                            catch (TaskCanceledException)
                            {
                                if (cancelToken.IsCancellationRequested)
                                {
                                    Logger.TraceDiagnostic("Request to {0} was cancelled!", args: new object[] { endPointRelativePath });
                                    // A cancelled upload returns null here, so UploadAsync
                                    // completes without an exception.
                                    return null;
                                }
                                Logger.TraceDiagnostic("Request to {0} timedout!", args: new object[] { endPointRelativePath });
                                throw new ExpectedRequestTimeOut();
                            }
                            catch (Exception ex)
                            {
                                // An exception whose text contains "unexpected end of stream" ends
                                // the upload as if it had succeeded, without logging. Every other
                                // failure is logged and rethrown.
                                if (ex.ToString().Contains("unexpected end of stream"))
                                {
                                    return null;
                                }
                                Logger.TraceError(string.Empty, ex);
                                throw;
                            }
                        }
                    }
                }
            }

            // Same Lollipop split as in ExecuteRawRequestAsync.
            if (global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.Lollipop)
                await UsingHttpHandler<HttpResponseMessage>(SendUpload);
            else
                await OldUsingHttpHandler<HttpResponseMessage>(SendUpload);
        }

        /// <summary>
        /// Builds a fresh handler and client around the shared CookieContainer, runs action, then
        /// writes the cookies the handler holds for BaseUri back through Cookies. The write-back
        /// and the delayed disposal run only if action returns normally.
        /// </summary>
        private async Task<T> UsingHttpHandler<T>(HttpAction<T> action)
        {
            var handler = new NativeMessageHandler(true, false)
            {
                CookieContainer = CookieContainer,
                UseCookies = true
            };
            // Pushes the current BaseUri cookies into the static native cookie handler before the
            // request is sent.
            cookieHandler.SetCookies(Cookies.Cast<Cookie>());
            var httpClient = new HttpClient(handler)
            {
                BaseAddress = BaseUri,
                Timeout = _httpClientTimeout
            };
            var response = 
                        await action(httpClient, handler);

            var receivedCookies = new CookieCollection();
            var containerCookies = handler.CookieContainer.GetCookies(BaseUri);
            for (var i=0; i< containerCookies.Count; i++)
            {
                receivedCookies.Add(containerCookies[i]);
            }
            // Only a non-empty set is written back, so a request that ends with no cookies leaves
            // the container as it was.
            if (receivedCookies.Count > 0)
                Cookies = receivedCookies;
            // Disposal runs on a new thread after 2000 ms, so the method returns without waiting,
            // and a returned Stream or HttpResponseMessage is not disposed here.
            new System.Threading.Thread(() =>
            {
                System.Threading.Thread.Sleep(2000);
                httpClient.Dispose();
                handler.Dispose();
            }).Start();
            return response;
        }

        /// <summary>
        /// Same steps as UsingHttpHandler, but using OldNativeMessageHandler for Android versions
        /// before Lollipop.
        /// </summary>
        private async Task<T> OldUsingHttpHandler<T>(OldHttpAction<T> action)
        {
            var handler = new OldNativeMessageHandler(true, false)
            {
                CookieContainer = CookieContainer,
                UseCookies = true
            };
            cookieHandler.SetCookies(Cookies.Cast<Cookie>());
            var httpClient = new HttpClient(handler)
            {
                BaseAddress = BaseUri,
                Timeout = _httpClientTimeout
            };
            var response =
                        await action(httpClient, handler);

            var receivedCookies = new CookieCollection();
            var containerCookies = handler.CookieContainer.GetCookies(BaseUri);
            for (var i = 0; i < containerCookies.Count; i++)
            {
                receivedCookies.Add(containerCookies[i]);
            }
            if (receivedCookies.Count > 0)
                Cookies = receivedCookies;
            new System.Threading.Thread(() =>
            {
                System.Threading.Thread.Sleep(2000);
                httpClient.Dispose();
                handler.Dispose(); 
            }).Start();
            return response;
        }

        /// <summary>
        /// Created on first use, then shared by every handler this instance builds.
        /// </summary>
        private CookieContainer CookieContainer
        {
            get { return _cookieContainer ??= new CookieContainer(); }
        }

        /// <summary>
        /// Reads and writes cookies for BaseUri only, so BaseUri must be set first. Setting adds to
        /// the container rather than replacing it: cookies with a new name, path or domain are
        /// added, matching ones are overwritten, and all others stay.
        /// </summary>
        public CookieCollection Cookies
        {
            get
            {
                return CookieContainer.GetCookies(BaseUri);
            }
            set
            {
                CookieContainer.Add(BaseUri, value);                
            }
        }

        public Uri BaseUri { get; set; }
        /// <summary>
        /// Zero or negative values are ignored, leaving the last timeout in place.
        /// </summary>
        public void SetTimeOut(int seconds)
        {
            if (seconds > 0)
                _httpClientTimeout = TimeSpan.FromSeconds(seconds);
        }

        /// <summary>
        /// Lets each request body receive the fresh client together with the concrete handler type
        /// built for it.
        /// </summary>
        private delegate Task<T> HttpAction<T>(HttpClient httpClient, NativeMessageHandler httpHandler);
        private delegate Task<T> OldHttpAction<T>(HttpClient httpClient, OldNativeMessageHandler httpHandler);
    }
}
