/*
 * Property bag for an error reply from the server, with status, request, error code and context,
 * and separate developer, user and exception messages.
 */
using Newtonsoft.Json;

namespace TelvaRio.Adaptor.Model
{
    public class ErrorResponse
    {
        #region Public Properties

        /// <summary>
        /// Kept as an int, so any status number fits, not only known ones.
        /// </summary>
        public int Status { get; set; }
        public string Request { get; set; }
        public string ErrorCode { get; set; }
        public string ErrorContext { get; set; }
        public string ErrorContextOverride { get; set; }
        public string DeveloperMessage { get; set; }
        public string UserMessage { get; set; }
        public string ExceptionMessage { get; set; }

        #endregion
    }
}
