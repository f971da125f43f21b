using System;
using System.Linq;
using System.Net;
using TelvaRio.Adaptor.Interfaces;
using TelvaRio.Adaptor.Model;

namespace TelvaRio.Adaptor.Services
{
    /// <summary>
    /// Evritro ClientServer Authentication Settings Storage in store
    /// </summary>
    public sealed class UserAccountSettingManager : IUserAccountSettingManager
    {
        /// <summary>
        /// These keys name entries in the setting store; renaming one orphans values already saved
        /// under the old key.
        /// </summary>
        private const string Setting_Key_User = "User";
        private const string Setting_key_AuthenticationTokens = "AuthenticationTokens";
        private const string Setting_Key_EvritroServerEndpoint = "EvritroServerEndpoint";
        private const string Setting_Key_EvritroServerEndpointPort = "EvritroServerEndpointPort";
        private const string Setting_Key_EvritroServerVersion = "EvritroServerVersion";
        private const string Setting_Key_MaximumAllowedUpload = "MaximumAllowedUpload";
        /// <summary>
        /// Unlike the other keys this one starts with an underscore; it must stay as is to find
        /// values already stored.
        /// </summary>
        private const string Setting_Key_MaximumAllowedUploadError = "_MaximumAllowedUploadError";
        private const string Setting_Key_DefaultFinishingOptionsForUpload = "DefaultFinishingOptionsForUpload";
        private const string Setting_Key_QRCodeReleaseEnabled = "QRCodeReleaseEnabled";

        /// <summary>
        /// All fields are static, so every instance shares one cache and one lock, and the last
        /// store passed to any constructor is the one used by all.
        /// </summary>
        private static object _locker = new object();

        private static User _user;
        private static CookieCollection _authenticationTokens;
        private static Uri _evritroServerEndpoint;
        private static int _evritroServerEndpointPort;
        private static Version _evritroServerVersion;
        private static long _maximumAllowedUpload;
        private static string _maximumAllowedUploadError;
        private static PrintJobFinishingOptions _defaultFinishingOptionsForUpload;
        private static bool? _QRCodeReleaseEnabled;
        private static ISettingStore _settingStore;

        /// <summary>
        /// Initializes a new instance of the <see cref="UserAccountSettingManager"/> class.
        /// </summary>
        /// <param name="settingStore">The setting store.</param>
        public UserAccountSettingManager(ISettingStore settingStore)
        {
            // Replaces the shared store for every existing instance as well, since _settingStore
            // is static.
            _settingStore = settingStore ?? throw new Exception("setting store is required");
        }

        /// <summary>
        /// Gets or sets the user.
        /// </summary>
        /// <value>The user.</value>
        public User User
        {
            get
            {
                lock (_locker)
                {
                    // Cached after the first read; a null from the store is not cached, so the
                    // store is read again next time.
                    if (_user == null)
                    {
                        _user = _settingStore.ReadSetting<User>(Setting_Key_User);
                    }
                    return _user;
                }
            }

            set
            {
                lock (_locker)
                {
                    // Saved to the store before the cache is updated, so a failing save leaves the
                    // old cached value in place.
                    _settingStore.SaveSetting(Setting_Key_User, value);
                    _user = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the authentication tokens.
        /// </summary>
        /// <value>The authentication tokens.</value>
        public CookieCollection AuthenticationTokens
        {
            get
            {
                lock (_locker)
                {
                    // Only the read is locked; the return below happens outside the lock and may
                    // see a value set in between.
                    if (_authenticationTokens == null)
                    {
                        _authenticationTokens = _settingStore.ReadSetting<CookieCollection>(Setting_key_AuthenticationTokens);
                    }
                }

                return _authenticationTokens;
            }
            set
            {
                lock (_locker)
                {
                    _settingStore.SaveSetting(Setting_key_AuthenticationTokens, value);
                    _authenticationTokens = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the evritro server endpoint.
        /// </summary>
        /// <value>The evritro server endpoint.</value>
        public Uri EvritroServerEndpoint
        {
            get
            {
                lock (_locker)
                {
                    if (_evritroServerEndpoint == null)
                    {
                        _evritroServerEndpoint = _settingStore.ReadSetting<Uri>(Setting_Key_EvritroServerEndpoint);
                    }

                    return _evritroServerEndpoint;
                }
            }
            set
            {
                lock (_locker)
                {
                    _settingStore.SaveSetting(Setting_Key_EvritroServerEndpoint, value);
                    _evritroServerEndpoint = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the evritro server endpoint port.
        /// </summary>
        /// <value>The evritro server endpoint port.</value>
        public int EvritroServerEndpointPort
        {
            get
            {
                lock (_locker)
                {
                    // Read from the store on every get; the cached field is never used as a cache.
                    _evritroServerEndpointPort = _settingStore.ReadSetting<int>(Setting_Key_EvritroServerEndpointPort);
                    return _evritroServerEndpointPort;
                }
            }
            set
            {
                lock (_locker)
                {
                    _settingStore.SaveSetting(Setting_Key_EvritroServerEndpointPort, value);
                    _evritroServerEndpointPort = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the evritro server version.
        /// </summary>
        /// <value>The evritro server version.</value>
        public Version EvritroServerVersion
        {
            get
            {
                lock (_locker)
                {
                    if (_evritroServerVersion == null)
                    {
                        _evritroServerVersion = _settingStore.ReadSetting<Version>(Setting_Key_EvritroServerVersion);
                    }

                    return _evritroServerVersion;
                }
            }
            set
            {
                lock (_locker)
                {
                    _settingStore.SaveSetting(Setting_Key_EvritroServerVersion, value);
                    _evritroServerVersion = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the allow upload size.
        /// </summary>
        /// <value>The allow upload.</value>
        public long MaximumAllowedUpload
        {
            get
            {
                lock (_locker)
                {
                    // Zero means "not loaded", so a stored limit of 0 is read from the store again
                    // on each get.
                    if (_maximumAllowedUpload == 0)
                    {
                        _maximumAllowedUpload = _settingStore.ReadSetting<long>(Setting_Key_MaximumAllowedUpload);
                    }

                    return _maximumAllowedUpload;
                }
            }
            set
            {
                lock (_locker)
                {
                    _settingStore.SaveSetting(Setting_Key_MaximumAllowedUpload, value);
                    _maximumAllowedUpload = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the allow upload size error triggered message.
        /// </summary>
        /// <value>The allow upload.</value>
        public string UploadSizeErrorMessage
        {
            get
            {
                lock (_locker)
                {
                    // A null or empty message counts as "not loaded" and is re-read each time.
                    if (string.IsNullOrEmpty(_maximumAllowedUploadError))
                    {
                        _maximumAllowedUploadError = _settingStore.ReadSetting<string>(Setting_Key_MaximumAllowedUploadError);
                    }

                    return _maximumAllowedUploadError;
                }
            }
            set
            {
                lock (_locker)
                {
                    // Here the cache is updated before saving, the reverse of the other setters,
                    // so a failing save leaves the new value cached.
                    _maximumAllowedUploadError = value;
                    _settingStore.SaveSetting(Setting_Key_MaximumAllowedUploadError, _maximumAllowedUploadError);
                }
            }
        }

        /// <summary>
        /// Gets or sets the default finishing options for upload.
        /// </summary>
        /// <value>The default finishing options for upload.</value>
        public PrintJobFinishingOptions DefaultFinishingOptionsForUpload
        {
            get
            {
                lock (_locker)
                {
                    if (_defaultFinishingOptionsForUpload == null)
                    {
                        _defaultFinishingOptionsForUpload = _settingStore.ReadSetting<PrintJobFinishingOptions>(Setting_Key_DefaultFinishingOptionsForUpload);
                    }

                    return _defaultFinishingOptionsForUpload;
                }
            }
            set
            {
                lock (_locker)
                {
                    _settingStore.SaveSetting(Setting_Key_DefaultFinishingOptionsForUpload, value);
                    _defaultFinishingOptionsForUpload = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [QR code release enabled].
        /// </summary>
        /// <value><c>true</c> if [QR code release enabled]; otherwise, <c>false</c>.</value>
        public bool QRCodeReleaseEnabled
        {
            get
            {
                lock (_locker)
                {
                    // A nullable bool marks "not loaded", so a stored false is cached just like
                    // true.
                    if (!_QRCodeReleaseEnabled.HasValue)
                    {
                        _QRCodeReleaseEnabled = _settingStore.ReadSetting<bool>(Setting_Key_QRCodeReleaseEnabled);
                    }

                    return _QRCodeReleaseEnabled.Value;
                }
            }

            set
            {
                lock (_locker)
                {
                    _settingStore.SaveSetting(Setting_Key_QRCodeReleaseEnabled, value);
                    _QRCodeReleaseEnabled = value;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is authenticated.
        /// </summary>
        /// <value><c>true</c> if this instance is authenticated; otherwise, <c>false</c>.</value>
        public bool IsAuthenticated
        {
            get
            {
                var isAuthenticationAlive = false;
                lock (_locker)
                {
                    // Reads the store directly rather than the cache.
                    var authenticationTokens = _settingStore.ReadSetting<CookieCollection>(Setting_key_AuthenticationTokens);
                    if (authenticationTokens != null)
                    {
                        // Only the first cookie's expiry decides; the others are not checked.
                        var firstCookie = authenticationTokens.Cast<Cookie>().FirstOrDefault();
                        if (firstCookie != null && !firstCookie.Expired)
                        {
                            isAuthenticationAlive = true;
                        }
                    }

                    if (!isAuthenticationAlive)
                    {
                        // Under the same lock as the read, so tokens saved meanwhile are kept; an
                        // expired or absent token set is deleted from the store and the cache.
                        _settingStore.RemoveSetting(Setting_key_AuthenticationTokens);
                        _authenticationTokens = null;
                    }
                }

                return isAuthenticationAlive;
            }
        }

        /// <summary>
        /// Removes the user.
        /// </summary>
        public void RemoveUser()
        {
            lock (_locker)
            {
                _settingStore.RemoveSetting(Setting_Key_User);
                _user = null;
            }
        }

        /// <summary>
        /// Removes the authentication tokens.
        /// </summary>
        public void RemoveAuthenticationTokens()
        {
            lock (_locker)
            {
                _settingStore.RemoveSetting(Setting_key_AuthenticationTokens);
                _authenticationTokens = null;
            }
        }
    }
}
