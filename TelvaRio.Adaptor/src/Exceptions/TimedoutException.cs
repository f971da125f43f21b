/*
 * Exception with a fixed message for a request to the server that timed out, optionally wrapping
 * the cause.
 */
using System;

namespace TelvaRio.Adaptor.Exceptions
{
    public class TimedoutException : Exception
    {
        #region Constructors

        public TimedoutException(Exception innerException = null)
            : base("The request to the TelvaRio Center server timed out", innerException)
        {
        }

        #endregion
    }
}
