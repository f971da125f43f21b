/*
 * Holds the signed-in account's state: user, authentication cookies, server endpoint and version,
 * upload size limit with its error text, default finishing options and QR code release.
 */
using System;
using System.Net;
using TelvaRio.Adaptor.Model;

namespace TelvaRio.Adaptor.Interfaces
{
    public interface IUserAccountSettingManager
    {
        #region Public Properties

        User User { get; set; }

        CookieCollection AuthenticationTokens { get; set; }

        Uri EvritroServerEndpoint { get; set; }

        Version EvritroServerVersion { get; set; }

        long MaximumAllowedUpload { get; set; }
        string UploadSizeErrorMessage { get; set; }

        PrintJobFinishingOptions DefaultFinishingOptionsForUpload { get; set; }

        /// <summary>
        /// Read-only here; how it is derived is left to the implementation.
        /// </summary>
        bool IsAuthenticated { get; }

        #endregion

        #region Public Methods

        /// <summary>
        /// User and tokens are cleared by separate calls, so one can be removed without the other.
        /// </summary>
        void RemoveUser();

        void RemoveAuthenticationTokens();

        bool QRCodeReleaseEnabled { get; set; }

        #endregion
    }
}
