using System;
using System.Linq;
using System.Runtime.CompilerServices;
using CommonServiceLocator;
using TelvaRio.Adaptor.Interfaces;
using TelvaRio.Adaptor.Model;

namespace TelvaRio.Adaptor.Utils
{
    /// <summary>
    /// The Logger helper class.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// Placeholders are line number, file name and member name, in that order, e.g. "[87 -
        /// Logger.cs - Trace] ".
        /// </summary>
        private const string HeaderFormat = "[{0} - {1} - {2}] ";

        /// <summary>
        /// Traces the specified message.
        /// </summary>
        /// <param name="message">The message, can be formatted using "{}" and have arguments.</param>
        /// <param name="traceLevel">The trace level.</param>
        /// <param name="exception">The exception.</param>
        /// <param name="memberName">Name of the method.</param>
        /// <param name="sourceFilePath">The source file path.</param>
        /// <param name="sourceLineNumber">The source line number.</param>
        /// <param name="args">The arguments.</param>
        public static void Trace(string message, TraceLevel traceLevel, Exception exception = null,
            [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "",
            [CallerLineNumber] int sourceLineNumber = 0, params object[] args)
        {
            // Logging must never take the caller down, so every failure here, including a missing
            // ITrace registration, is swallowed.
            try
            {
                // Keeps only the text after the last '/', so "a/b/Logger.cs" gives "Logger.cs"; a
                // path using '\' separators is kept whole.
                var fileName = sourceFilePath.Split('/').Last();
                var header = string.Format(HeaderFormat, sourceLineNumber, fileName, memberName);
                var exceptionSection = string.Empty;
                if (exception != null)
                {
                    // The exception section starts and ends with a newline so the stack trace sits
                    // on its own lines under the header.
                    exceptionSection = $"\nAn exception occured: {exception.Message}\n{exception.StackTrace}\n";
                }

                var messageSection = string.Empty;
                if (!string.IsNullOrEmpty(message))
                {
                    // With args present, the message is a composite format string; braces meant
                    // literally must be doubled or string.Format throws, and the whole trace is
                    // then dropped. Without args it is kept as it is.
                    messageSection = args == null || args.Length == 0 ? message : string.Format(message, args);
                }

                // Any TraceLevel other than the three named below reaches ITrace with an empty
                // level label.
                var level = string.Empty;
                switch (traceLevel)
                {
                    case TraceLevel.Diagnostic:
                        level = "[Diagnostic]";
                        break;
                    case TraceLevel.Error:
                        level = "[Error]";
                        break;
                    case TraceLevel.Warning:
                        level = "[Warning]";
                        break;
                }

                // The level label is not part of this string; it goes to ITrace as its own
                // argument.
                var logString = header + messageSection + exceptionSection;

                // Resolved on every call rather than cached, so the registered ITrace can change
                // after start-up.
                ServiceLocator.Current.GetInstance<ITrace>()
                    .Trace(traceLevel, level, logString);
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Traces the diagnostic.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="exception">The exception.</param>
        /// <param name="memberName">Name of the method.</param>
        /// <param name="sourceFilePath">The source file path.</param>
        /// <param name="sourceLineNumber">The source line number.</param>
        /// <param name="args">The arguments.</param>
        public static void TraceDiagnostic(string message, Exception exception = null,
            [CallerMemberName] string memberName = "",
            [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0,
            params object[] args)
        {
            // The caller-info values are passed on explicitly; otherwise the compiler would fill
            // them with this wrapper's own name and line.
            Trace(message, TraceLevel.Diagnostic, exception, memberName, sourceFilePath, sourceLineNumber, args);
        }

        /// <summary>
        /// Traces the error.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="exception">The exception.</param>
        /// <param name="memberName">Name of the method.</param>
        /// <param name="sourceFilePath">The source file path.</param>
        /// <param name="sourceLineNumber">The source line number.</param>
        /// <param name="args">The arguments.</param>
        public static void TraceError(string message, Exception exception = null,
            [CallerMemberName] string memberName = "",
            [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0,
            params object[] args)
        {
            // Caller info is forwarded so the header names the original caller, not TraceError.
            Trace(message, TraceLevel.Error, exception, memberName, sourceFilePath, sourceLineNumber, args);
        }

        /// <summary>
        /// Traces the warning.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="exception">The exception.</param>
        /// <param name="memberName">Name of the method.</param>
        /// <param name="sourceFilePath">The source file path.</param>
        /// <param name="sourceLineNumber">The source line number.</param>
        /// <param name="args">The arguments.</param>
        public static void TraceWarning(string message, Exception exception = null,
            [CallerMemberName] string memberName = "",
            [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0,
            params object[] args)
        {
            // Caller info is forwarded so the header names the original caller, not TraceWarning.
            Trace(message, TraceLevel.Warning, exception, memberName, sourceFilePath, sourceLineNumber, args);
        }
    }
}
