using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TelvaRio.Adaptor.Exceptions;
using TelvaRio.Adaptor.Extensions;
using TelvaRio.Adaptor.Interfaces;
using TelvaRio.Adaptor.Model;
using TelvaRio.Adaptor.Utils;

namespace TelvaRio.Adaptor.Services
{
    /// <summary>
    /// Wraps the server's HTTP API and turns transport and HTTP failures into the Expected*
    /// exception types; all settings it learns are stored through the account setting manager.
    /// </summary>
    public class EvritroService : IEvritroService
    {
        private readonly WebReqeustHelper _webHelper;

        private readonly IUserAccountSettingManager _userAccountSettingManager;

        private const string EvritroApiAuthenticationRequestHeader = "Authorization";
        private const string EvritroApiVersionHeader = "X-EVRITRO-API-VERSION";
        private const string EvritroApiUserUriCookie = "EvritroAPI.X-EVRITRO-USER-URI";
        /// <summary>
        /// These key names must match the JSON the server returns; a renamed key on the server
        /// makes the value fall back to a default.
        /// </summary>
        private const string EvritroUploadMessageKey = "UploadFailed_ExceededSize_Text";
        private const string EvritroSettingsRoot = "PrintCenter";
        private const string EvritroSettingsMaxUploadKey = "Maximum Allowed Upload";
        private const string EvritroSettingsQRCodeReleaseEnabledKey = "EnableCameraScanner";
        private const int DefaultTimeOutSeconds = 30;
        /// <summary>
        /// Uploads use 600 seconds against 30 for other calls; the longer timeout is set just for
        /// the upload and restored afterwards.
        /// </summary>
        private const int UploadFileTimeOutSeconds = 600;

        /// <summary>
        /// Initializes a new instance of the <see cref="EvritroService" /> class.
        /// </summary>
        /// <param name="currentUserAgentInfo">The current user agent information.</param>
        /// <param name="userAccountSettingManager">The user account setting manager.</param>
        /// <exception cref="Exception"></exception>
        public EvritroService(IUserAgentInfo currentUserAgentInfo, IUserAccountSettingManager userAccountSettingManager)
        {
            if (currentUserAgentInfo == null)
            {
                throw new Exception("currentUserAgentInfo is required");
            }

            if (userAccountSettingManager == null)
            {
                throw new Exception("userAccountSettingManager is required");
            }
            _userAccountSettingManager = userAccountSettingManager;

            var userAgent = currentUserAgentInfo.ToUserAgentString();

            // One helper is shared by every call, so BaseUri, Cookies and timeout set by one call
            // persist into the next; each method sets BaseUri first.
            _webHelper = new WebReqeustHelper(userAgent, DefaultTimeOutSeconds);
        }

        /// <summary>
        /// Uploads the document.
        /// </summary>
        /// <param name="fileContent">Content of the file.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="metaData">The meta data.</param>
        /// <param name="progressCallback">The progress callback.</param>
        /// <param name="canceltoken">The cancellation token.</param>
        /// <param name="endPointRelativePath">The end point relative path.</param>
        /// <returns></returns>
        /// <exception cref="ExpectedUnSupportedFileType"></exception>
        /// <exception cref="ExpectedAuthdicationNeeded"></exception>
        /// <exception cref="ExpectedFileUploadDeny"></exception>
        /// <exception cref="ExpectedRequestTimeOut"></exception>
        /// <exception cref="ExpectedFileUploadIssue"></exception>
        /// <exception cref="ExpectedFileUploadUserCanceled"></exception>
        public async Task UploadDocument(byte[] fileContent, string fileName, PrintJobUploadFinishingOptions metaData, Action<long, long> progressCallback, CancellationToken canceltoken, string endPointRelativePath = "/EvritroAPI/{0}/printjobs")
        {
            // The file type is checked locally before any network traffic, so an unknown extension
            // fails without contacting the server.
            var extension = MimeAssistant.GetFileExtension(fileName);
            var mimeTypeFromExtension = MimeAssistant.GetMimeTypeFromExtension(extension);

            if (string.IsNullOrEmpty(mimeTypeFromExtension))
            {
                if (string.IsNullOrEmpty(extension))
                {
                    // Gives the exception readable text instead of an empty string.
                    extension = "No extension";
                }

                throw new ExpectedUnSupportedFileType(extension);
            }

            var fileSizeError = false;

            long totalSize = 0;
            try
            {
                // Reading EvritroServerEndpoint throws if no domain has been validated yet.
                _webHelper.BaseUri = EvritroServerEndpoint;
                _webHelper.Cookies = _userAccountSettingManager.AuthenticationTokens;
                _webHelper.SetTimeOut(UploadFileTimeOutSeconds);
                await _webHelper.UploadAsync(endPointRelativePath, fileContent, fileName,
                    mimeTypeFromExtension, metaData,
                    (transfered, total) =>
                    {
                        // The total is only kept here and is not read later in this method.
                        totalSize = total;
                        progressCallback(transfered, total);
                    }, canceltoken);

                _webHelper.SetTimeOut(DefaultTimeOutSeconds);
            }
            catch (WebException ew)
            {
                // A failure without a response, such as a lost connection, has no status and is
                // reported as an upload issue, like any status not listed below.
                var httpStatusCode = (ew.Response as HttpWebResponse)?.StatusCode;

                switch (httpStatusCode)
                {
                    //The request requires user authentication. The response MUST include a WWW-Authenticate header field containing a challenge applicable to the requested resource. 
                    case HttpStatusCode.Unauthorized:
                        throw new ExpectedAuthdicationNeeded();

                    // The server understood the request, but is refusing to fulfill it. Authorization will not help and the request SHOULD NOT be repeate
                    case HttpStatusCode.Forbidden:
                        throw new ExpectedFileUploadDeny();

                    // The client did not produce a request within the time that the server was prepared to wait.The client MAY repeat the request without modifications at any later time.
                    case HttpStatusCode.RequestTimeout:
                        throw new ExpectedRequestTimeOut();

                    //The server is refusing to process a request because the request entity is larger than the server is willing or able to process. 
                    case HttpStatusCode.RequestEntityTooLarge:
                        // A 413 is not thrown inside the catch; it is thrown after the finally
                        // block so the timeout is restored first.
                        fileSizeError = true;
                        break;

                    // The server, while acting as a gateway or proxy, did not receive a timely response from the upstream server specified by the URI(e.g.HTTP, FTP, LDAP) or some other auxiliary server(e.g.DNS) it needed to access in attempting to complete the request.
                    case HttpStatusCode.GatewayTimeout:
                        throw new ExpectedRequestTimeOut();

                    case HttpStatusCode.UnsupportedMediaType:
                        throw new ExpectedUnSupportedFileType(extension);

                    default:
                        throw new ExpectedFileUploadIssue();
                }
            }
            catch (HttpRequestException httpRequestException)
            {
                // The status is recognised by searching the exception message, so the check
                // depends on the wording of the HTTP stack's message.
                if (httpRequestException.Message.Contains("401"))
                {
                    throw new ExpectedAuthdicationNeeded();
                }

                // The trailing space is part of the text searched for.
                if (httpRequestException.Message.Contains("timeout "))
                {
                    throw new ExpectedRequestTimeOut();
                }

                // Matches any message containing "50", which covers 5xx codes such as 500 or 503.
                if (httpRequestException.Message.Contains("50"))
                {
                    throw new ExpectedFileUploadIssue();
                }
                // Any other failure, such as a refused connection, is an upload issue as well.
                throw new ExpectedFileUploadIssue();
            }
            catch (OperationCanceledException)
            {
                // Cancellation through the token surfaces as a user-cancel failure rather than
                // OperationCanceledException.
                throw new ExpectedFileUploadUserCanceled();
            }
            catch (ObjectDisposedException)
            {
                throw new ExpectedFileUploadIssue();
            }
            catch (Exception exx)
            {
                throw exx;
            }
            finally
            {
                // Restores the normal timeout on every path, since the shared helper would
                // otherwise keep the 600-second upload timeout.
                _webHelper.SetTimeOut(DefaultTimeOutSeconds);
            }

            if (fileSizeError)
            {
                throw new ExpectedFileSizeTooLarge();
            }
        }

        /// <summary>
        /// Does nothing; an upload is cancelled through its cancellation token.
        /// </summary>
        public void TryCancelRequest()
        {
        }

        /// <summary>
        /// Gets the evritro server base URL with domain name and the IP Port.
        /// </summary>
        /// <value>
        /// The evritro server endpoint.
        /// </value>
        /// <exception cref="System.Exception">Validate Domain first</exception>
        public Uri EvritroServerEndpoint
        {
            get
            {
                // The endpoint is only stored after ValidateDomain reaches the server, so every
                // other call requires that step first.
                if (_userAccountSettingManager.EvritroServerEndpoint == null)
                {
                    throw new Exception("Validate Domain first");
                }

                return _userAccountSettingManager.EvritroServerEndpoint;
            }
        }

        /// <summary>
        /// Logons the specified user name.
        /// </summary>
        /// <param name="userName">The user name.</param>
        /// <param name="password">The password.</param>
        /// <param name="endPointRelativePath">The end point relative path.</param>
        /// <returns></returns>
        /// <exception cref="ExpectedInvailidateCredential">
        /// </exception>
        /// <exception cref="ExpectedLoginNetworkIssue"></exception>
        /// <exception cref="ExpectedUnknown"></exception>
        /// <exception cref="ExpectedExcetpion">
        /// </exception>
        public async Task<bool> Logon(string userName, string password, string endPointRelativePath)
        {
            // A blank user name is rejected before any request; the password may be empty.
            if (string.IsNullOrEmpty(userName))
            {
                throw new ExpectedInvailidateCredential();
            }

            var header = new Dictionary<string, string>();
            // The header value is "EVRITRO-USER " followed by Base64 of "user:password", e.g.
            // "a:b" gives "YTpi".
            var authorization = string.Format("EVRITRO-USER {0}", string.Format("{0}:{1}", userName, password).ToBase64String());
            header.Add(EvritroApiAuthenticationRequestHeader, authorization);

            _webHelper.BaseUri = EvritroServerEndpoint;

            User user = null;
            try
            {
                user = await _webHelper.GetAsync<User>(endPointRelativePath, CancellationToken.None, header);
            }

            #region ExceptionHandling
            catch (WebException ew)
            {
                // The status check tolerates a missing response; any non-401 web failure counts as
                // a network issue.
                if ((ew.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.Unauthorized)
                {
                    throw new ExpectedInvailidateCredential();
                }
                throw new ExpectedLoginNetworkIssue();
            }
            catch (HttpRequestException httpRequestException)
            {
                // A 300 status in the message is treated like a 401, as bad credentials.
                if (httpRequestException.Message.Contains("401") || httpRequestException.Message.Contains("300"))
                {
                    throw new ExpectedInvailidateCredential();
                }
                throw new ExpectedLoginNetworkIssue();

            }
            catch (Exception ex)
            {
                // Expected* failures pass through unchanged; only other exceptions become
                // ExpectedUnknown.
                if (ex is ExpectedExcetpion)
                {
                    throw;
                }
                throw new ExpectedUnknown();
            }
            #endregion
            // A null user means the server replied without a user; nothing is stored and false is
            // returned.
            if (user == null)
            {
                return false;
            }

            // The cookies the helper collected during this login become the stored session tokens.
            _userAccountSettingManager.AuthenticationTokens = _webHelper.Cookies;

            // When the server sends no user URI, it is taken from the URI cookie, URL-decoded; a
            // missing cookie leaves it null.
            if (string.IsNullOrEmpty(user.UserUri) && _userAccountSettingManager.AuthenticationTokens != null)
            {
                var userUriCookie = _userAccountSettingManager.AuthenticationTokens.Cast<Cookie>()
                    .FirstOrDefault(c => c.Name == EvritroApiUserUriCookie);
                user.UserUri = WebUtility.UrlDecode(userUriCookie?.Value);

            }
            // Stored once its URI is known, so a restored session still knows where to upload.
            _userAccountSettingManager.User = user;

            return true;
        }

        /// <summary>
        /// Logs the user off.
        /// </summary>
        public void Logoff()
        {
            // The stored session and user are removed, and the setting manager's cached copies.
            _userAccountSettingManager.RemoveAuthenticationTokens();
            _userAccountSettingManager.RemoveUser();
        }

        /// <summary>
        /// Validates the domain.
        /// </summary>
        /// <param name="domainName">Name of the domain.</param>
        /// <param name="portNumber">The port number.</param>
        /// <param name="endPointRelativePath">The end point relative path.</param>
        /// <returns></returns>
        /// <exception cref="ExpectedHostPortOutSideRange"></exception>
        /// <exception cref="ExpectedInvalidateDomainName"></exception>
        /// <exception cref="ExpectedCanNotReachHost"></exception>
        public async Task<bool> ValidateDomain(string domainName, int portNumber, string endPointRelativePath)
        {
            // Valid TCP ports are 1 to 65535; the check runs before any network use.
            if (portNumber < 1 || portNumber > 65535)
            {
                throw new ExpectedHostPortOutSideRange();
            }

            // if there is space, then remove it at the end or it will be an invalid URI and that will fail this test
            domainName = domainName.Trim();
            // Inner spaces are removed as well, so "print server.org" becomes "printserver.org".
            domainName = domainName.Replace(" ", "");

            // The pattern has no anchors and ignores case, so it passes if any part of the name
            // looks like a dotted host.
            var hostNameRegex = new Regex(@"(?:[a-z0-9](?:[a-z0-9-]{0,61}[a-z0-9])?\.)+[a-z0-9][a-z0-9-]{0,61}[a-z0-9]", RegexOptions.IgnoreCase);
            if (!hostNameRegex.IsMatch(domainName))
            {
                throw new ExpectedInvalidateDomainName();
            }

            // Port 80 alone selects plain http; every other port, including 8080, uses https.
            var scheme = portNumber == 80 ? "http" : "https";
            var printCenterUri = new UriBuilder(scheme, domainName, portNumber).Uri;

            try
            {
                _webHelper.BaseUri = printCenterUri;
                await _webHelper.GetAsync<string>(endPointRelativePath, CancellationToken.None);
                // The endpoint is stored only after the server answers, so a failed probe keeps
                // the previous endpoint.
                _userAccountSettingManager.EvritroServerEndpoint = printCenterUri;
            }
            catch (ObjectDisposedException)
            {
                throw new ExpectedCanNotReachHost();
            }
            catch (Exception ex)
            {
                // Everything that is not already an Expected* failure is reported as an
                // unreachable host.
                if (!(ex is ExpectedExcetpion))
                {
                    throw new ExpectedCanNotReachHost();
                }
                throw;
            }

            return true;
        }

        /// <summary>
        /// Syncs the server text to user profile.
        /// </summary>
        /// <param name="endPointRelativePath">The end point relative path.</param>
        /// <returns><c>true</c> once the upload size error message is stored.</returns>
        public async Task<bool> SyncServerTextToUserProfile(string endPointRelativePath)
        {
            _webHelper.BaseUri = EvritroServerEndpoint;
            var jsText = await _webHelper.GetAsync<string>(endPointRelativePath, CancellationToken.None);
            // The server returns a JavaScript assignment; the prefix is stripped so the rest
            // parses as JSON.
            jsText = jsText.Replace("var TelvaRioCenterText = ", "");
            // Trailing whitespace or a newline goes first, so the last character is the ';'.
            jsText = jsText.TrimEnd();
            jsText = jsText.Substring(0, jsText.Length - 1); // remove the last ';'
            var json = JObject.Parse(jsText);

            // A missing key stores an empty message rather than null.
            _userAccountSettingManager.UploadSizeErrorMessage = (json[EvritroUploadMessageKey] != null ? json[EvritroUploadMessageKey].ToObject<string>() : "");
            return true;
        }

        /// <summary>
        /// Syncs the server settings to user profile.
        /// </summary>
        /// <param name="endPointRelativePath">The end point relative path.</param>
        /// <returns></returns>
        public async Task<bool> SyncServerSettingsToUserProfile(string endPointRelativePath)
        {
            try
            {
                _webHelper.BaseUri = EvritroServerEndpoint;
                using var response = await _webHelper.GetAsync<HttpResponseMessage>(endPointRelativePath, CancellationToken.None);

                // The version is checked before the body is read, so an old or unlabelled server
                // fails before any setting is stored.
                VerifyApiVersion(response);

                // .Result blocks on the content stream inside an async method.
                using (var reader = new StreamReader(response.Content.ReadAsStreamAsync().Result))
                {
                    var jsText = reader.ReadToEnd();
                    var json = JObject.Parse(jsText);
                    // A missing PrintCenter object makes the indexer return null, and the next
                    // lookup then throws, which ends up as ExpectedCanNotReachPrintCenter.
                    var maxUpload = json[EvritroSettingsRoot][EvritroSettingsMaxUploadKey] != null ? json[EvritroSettingsRoot][EvritroSettingsMaxUploadKey].ToObject<long>() : 0;
                    // Only "allow", "yes" or "true", in any case, turn QR release on; anything
                    // else, including a missing key, turns it off.
                    var qrEnabled = json[EvritroSettingsRoot][EvritroSettingsQRCodeReleaseEnabledKey] != null ? json[EvritroSettingsRoot][EvritroSettingsQRCodeReleaseEnabledKey].ToString().ToLower() : "";

                    _userAccountSettingManager.MaximumAllowedUpload = maxUpload;
                    _userAccountSettingManager.QRCodeReleaseEnabled
                        = ((qrEnabled == "allow") || (qrEnabled == "yes") || (qrEnabled == "true"));

                    // The server's finishing options, over the defaults where it sends none, become
                    // the options every upload is sent with.
                    PrintJobFinishingOptions defaultFinishingOption = new PrintJobFinishingOptions();

                    var defaultFinishingOptionJson = json[EvritroSettingsRoot]["FinishingOptions"] as JObject;
                    if (defaultFinishingOptionJson != null)
                    {
                        // Each finishing key must be present and well formed; a missing key or a
                        // non-numeric count throws and reports the print center as unreachable.
                        defaultFinishingOption.Duplex = ConvertToBool(defaultFinishingOptionJson["Duplex"].ToObject<string>());
                        defaultFinishingOption.Mono = ConvertToBool(defaultFinishingOptionJson["Mono"].ToObject<string>());
                        defaultFinishingOption.PagesPerSide = int.Parse(defaultFinishingOptionJson["PagesPerSide"].ToObject<string>());
                        defaultFinishingOption.Copies = int.Parse(defaultFinishingOptionJson["Copies"].ToObject<string>());
                        defaultFinishingOption.DefaultPageSize = defaultFinishingOptionJson["DefaultPageSize"].ToObject<string>();
                    }
                    _userAccountSettingManager.DefaultFinishingOptionsForUpload = defaultFinishingOption;
                }
            }
            catch (Exception ex)
            {
                if (!(ex is ExpectedExcetpion))
                {
                    throw new ExpectedCanNotReachPrintCenter();
                }
                throw;
            }

            return true;
        }

        /// <summary>
        /// Verifies the API version.
        /// </summary>
        /// <param name="response">The response.</param>
        /// <exception cref="TelvaRio.Adaptor.Exceptions.ExpectedApiVersionTooLow">API version below 2.4 or unreadable</exception>
        private void VerifyApiVersion(HttpResponseMessage response)
        {
            var version = "";
            IEnumerable<string> values;
            if (response.Headers.TryGetValues(EvritroApiVersionHeader, out values))
            {
                // If the header appears more than once, only its first value is used.
                version = values.First();
            }

            Version versionObj;
            if (Version.TryParse(version, out versionObj))
            {
                // if major and minor version are too low, then needs evritro server upgrade
                if (versionObj < new Version(2, 4))
                {
                    Logger.TraceError($"API Version {version} is not supported");
                    throw new ExpectedApiVersionTooLow();
                }
            }
            else
            {
                Logger.TraceError($"API Version {version} is wrong format");
                // A missing header gives "", which fails to parse and is reported as a version too
                // low.
                throw new ExpectedApiVersionTooLow();
            }

            // Stored only after the checks pass, so a rejected server never changes the saved
            // version.
            _userAccountSettingManager.EvritroServerVersion = Version.Parse(version);
        }

        private static bool ConvertToBool(string value)
        {
            // The replacements run in order on the whole string: "NO" is turned into "FALSE"
            // before the single "N", and "YES" before "Y". Letters inside words are changed too,
            // so "DENY" has become "DEFALSETRUE" before its own replacement runs; any text that
            // does not end as exactly TRUE or FALSE gives false.
            value = value.ToUpper().Replace("YES", "TRUE").Replace("Y", "TRUE").Replace("1", "TRUE").Replace("NO", "FALSE").Replace("N", "FALSE").Replace("0", "FALSE").Replace("ALLOW", "TRUE").Replace("DENY", "FALSE");
            var result = false;
            // A value that does not parse leaves the result false.
            bool.TryParse(value, out result);
            return result;
        }
    }
}
