/*
 * Thin wrappers over ILog.Log. Each wraps the message in a lambda and picks a level, so formatting
 * happens only when that level is on.
 */
using System;

namespace Cyrarix.Common.Logging
{
    /// <summary>
    /// The short-hand logging calls used throughout the code.
    /// </summary>
    internal static class LogExtensions
    {
        /// <summary>
        /// Calls without arguments pass an empty parameter array, so the provider does not format
        /// and braces in the message are written literally.
        /// </summary>
        public static void Debug(this ILog logger, string message)
        {
            logger.Log(LogLevel.Debug, () => message);
        }

        public static void Trace(this ILog logger, string message)
        {
            logger.Log(LogLevel.Trace, () => message);
        }

        /// <summary>
        /// Format variants hand args to the provider, which applies string.Format with the
        /// invariant culture and keeps the raw message if the braces do not match.
        /// </summary>
        public static void TraceFormat(this ILog logger, string message, params object[] args)
        {
            logger.Log(LogLevel.Trace, () => message, null, args);
        }

        public static void Info(this ILog logger, string message)
        {
            logger.Log(LogLevel.Info, () => message);
        }

        public static void InfoFormat(this ILog logger, string message, params object[] args)
        {
            logger.Log(LogLevel.Info, () => message, null, args);
        }

        public static void Warn(this ILog logger, string message)
        {
            logger.Log(LogLevel.Warn, () => message);
        }

        public static void WarnFormat(this ILog logger, string message, params object[] args)
        {
            logger.Log(LogLevel.Warn, () => message, null, args);
        }

        /// <summary>
        /// formatParams are applied as for WarnFormat, and the exception is attached to the log
        /// event.
        /// </summary>
        public static void WarnException(this ILog logger, string message, Exception exception, params object[] formatParams)
        {
            logger.Log(LogLevel.Warn, () => message, exception, formatParams);
        }

        public static void Error(this ILog logger, string message)
        {
            logger.Log(LogLevel.Error, () => message);
        }

        public static void ErrorFormat(this ILog logger, string message, params object[] args)
        {
            logger.Log(LogLevel.Error, () => message, null, args);
        }

        public static void ErrorException(this ILog logger, string message, Exception exception, params object[] formatParams)
        {
            logger.Log(LogLevel.Error, () => message, exception, formatParams);
        }
    }
}
