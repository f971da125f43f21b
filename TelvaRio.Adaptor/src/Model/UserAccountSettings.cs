/*
 * Snapshot of account settings holding only the UserBase part of the user, the cookies and the
 * server endpoint.
 */
using System;
using System.Net;
namespace TelvaRio.Adaptor.Model
{
    public class UserAccountSettings
    {
        #region Public Properties

        public UserBase User { get; set; }
        public CookieCollection AuthenticationTokens { get; set; }
        public Uri EvritroServerEndpoint { get; set; }
        #endregion
    }
}
