using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Cyrarix.Common.Logging
{
    /// <summary>
    /// Hands out loggers; the logs are written through NLog.
    /// </summary>
    internal static class LogProvider
    {
        private static readonly ILogProvider currentLogProvider = new NLogLogProvider();

        /// <summary>
        /// Gets a logger named after the class that calls this method.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static ILog GetCurrentClassLogger()
        {
            var declaringType = new StackFrame(1, false).GetMethod()?.DeclaringType;
            return GetLogger(declaringType?.FullName ?? "Cyrarix.Common");
        }

        internal static ILog GetLogger(string name)
        {
            return new LoggerExecutionWrapper(currentLogProvider.GetLogger(name));
        }
    }

    /// <summary>
    /// Wraps a <see cref="Logger"/> so that a failing message function never reaches the caller.
    /// </summary>
    internal class LoggerExecutionWrapper : ILog
    {
        private const string failedToGenerateLogMessage = "Failed to generate log message";

        private readonly Logger logger;

        internal LoggerExecutionWrapper(Logger logger)
        {
            this.logger = logger;
        }

        public bool Log(LogLevel logLevel, Func<string> messageFunc, Exception exception = null, params object[] formatParameters)
        {
            if (messageFunc == null)
            {
                return logger(logLevel, null);
            }

            Func<string> wrappedMessageFunc = () =>
            {
                try
                {
                    return messageFunc();
                }
                catch (Exception ex)
                {
                    logger(LogLevel.Error, () => failedToGenerateLogMessage, ex);
                }
                return null;
            };
            return logger(logLevel, wrappedMessageFunc, exception, formatParameters);
        }
    }
}
