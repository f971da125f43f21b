/*
 * Exception with a fixed message for an unauthorized endpoint, optionally wrapping the underlying
 * error.
 */
using System;

namespace TelvaRio.Adaptor.Exceptions
{
    public class UnauthorizedException : Exception
    {
        #region Constructors

        public UnauthorizedException(Exception innerException = null)
            : base("The specified endpoint is unauthorized", innerException)
        {
        }

        #endregion
    }
}
