/*
 * Adapts NLog to the Logger delegate. GetLogger closes over one NLog logger per name; the delegate
 * maps the level, checks that it is enabled, builds and optionally formats the message, then
 * writes a LogEventInfo. LoggerExecutionWrapper calls this delegate, and the context methods push
 * NLog scope state.
 */
using System;
using System.Globalization;
using NLog;

namespace Cyrarix.Common.Logging
{
    /// <summary>
    /// Writes the log through NLog; the targets come from the NLog configuration the host loads.
    /// </summary>
    internal class NLogLogProvider : ILogProvider
    {
        public Logger GetLogger(string name)
        {
            var nlogLogger = LogManager.GetLogger(name);

            // Returns true only when an event was written, or, for a null message function,
            // whether the level is enabled.
            return (logLevel, messageFunc, exception, formatParameters) =>
            {
                var nlogLevel = ToNLogLevel(logLevel);

                // Without a message the caller only asks whether the level is on.
                if (messageFunc == null)
                {
                    return nlogLogger.IsEnabled(nlogLevel);
                }

                if (!nlogLogger.IsEnabled(nlogLevel))
                {
                    return false;
                }

                var message = messageFunc();
                // For example "Synced {0} users" with [5] gives "Synced 5 users"; a null message
                // or no parameters skips formatting.
                if (message != null && formatParameters != null && formatParameters.Length > 0)
                {
                    // A message whose braces do not fit the arguments is written unformatted.
                    try
                    {
                        message = string.Format(CultureInfo.InvariantCulture, message, formatParameters);
                    }
                    catch (FormatException)
                    {
                    }
                }

                // The message is passed already formatted and with no parameters, so NLog does not
                // format it again.
                var logEvent = new LogEventInfo(nlogLevel, name, null, message, null, exception);
                // Naming LoggerExecutionWrapper as the wrapper type lets NLog skip its frames when
                // it finds the call site.
                nlogLogger.Log(typeof(LoggerExecutionWrapper), logEvent);
                return true;
            };
        }

        public IDisposable OpenNestedContext(string message)
        {
            // Disposing the returned object removes the pushed state.
            return ScopeContext.PushNestedState(message);
        }

        public IDisposable OpenMappedContext(string key, string value)
        {
            return ScopeContext.PushProperty(key, value);
        }

        private static NLog.LogLevel ToNLogLevel(LogLevel logLevel)
        {
            switch (logLevel)
            {
                case LogLevel.Trace:
                    return NLog.LogLevel.Trace;
                case LogLevel.Debug:
                    return NLog.LogLevel.Debug;
                case LogLevel.Info:
                    return NLog.LogLevel.Info;
                case LogLevel.Warn:
                    return NLog.LogLevel.Warn;
                case LogLevel.Error:
                    return NLog.LogLevel.Error;
                default:
                    return NLog.LogLevel.Fatal;
            }
        }
    }
}
