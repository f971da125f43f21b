/*
 * Exception with a fixed "not authenticated" message, optionally wrapping the exception that
 * revealed it.
 */
using System;

namespace TelvaRio.Adaptor.Exceptions
{
    public class NotAuthenticatedException : Exception
    {
        #region Constructors

        public NotAuthenticatedException(Exception innerException = null)
            : base("User is not authenticated", innerException)
        {
        }

        #endregion
    }
}
