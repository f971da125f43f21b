/*
 * Exception with a fixed message for a reply that is invalid or cannot be converted from JSON,
 * optionally wrapping the cause.
 */
using System;

namespace TelvaRio.Adaptor.Exceptions
{
    public class InvalidResponseContentException : Exception
    {
        #region Constructors

        public InvalidResponseContentException(Exception innerException = null)
            : base("Invalid response received or failure to convert json to object", innerException)
        {
        }

        #endregion
    }
}
