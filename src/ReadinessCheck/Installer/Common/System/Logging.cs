/*
 * Sends log messages to System.Diagnostics.Trace, tagging each with a severity and a source name
 * wrapped in a LogMessageInfo. Every severity has three overloads: the default source, an explicit
 * source, or composite formatting that falls back to the default-source overload. The class holds
 * no state beyond one constant.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Installer.Common.System
{
	public static class Logging {
		
		/// <summary>
		/// Source name used whenever the caller gives none.
		/// </summary>
		const string LoggingSource = "Installer.Common";

		public static void LogTrace(string message) {
			Trace.WriteLine(new LogMessageInfo(TraceEventType.Verbose, LoggingSource), message);
		}

		public static void LogTrace(string message, string loggingSource) {
			Trace.WriteLine(new LogMessageInfo(TraceEventType.Verbose, loggingSource), message);
		}

		/// <summary>
		/// A call with exactly one extra string argument, such as LogTrace("x {0}", "y"), binds to
		/// the explicit-source overload rather than this one, so "y" becomes the source and nothing
		/// is formatted.
		/// </summary>
		public static void LogTrace(string message, params object[] args) {
			LogTrace(string.Format(message, args));
		}

		public static void LogInfo(string message) {
			Trace.WriteLine(new LogMessageInfo(TraceEventType.Information, LoggingSource), message);
		}

		public static void LogInfo(string message, string loggingSource) {
			Trace.WriteLine(new LogMessageInfo(TraceEventType.Information, loggingSource), message);
		}

		public static void LogInfo(string message, params object[] args) {
			LogInfo(string.Format(message, args));
		}

		public static void LogError(string message) {
			Trace.WriteLine(new LogMessageInfo(TraceEventType.Error, LoggingSource), message);
		}

		/// <summary>
		/// Always returns false, so inside a catch `when` filter it logs without catching, and the
		/// exception keeps propagating.
		/// </summary>
		public static bool LogException(string message) {
			Trace.WriteLine(new LogMessageInfo(TraceEventType.Critical, LoggingSource), message);
			return false;
		}

		public static void LogError(string message, string loggingSource) {
			Trace.WriteLine(new LogMessageInfo(TraceEventType.Error, loggingSource), message);
		}

		public static void LogError(string message, params object[] args) {
			LogError(string.Format(message, args));
		}

		public static void LogWarn(string message) {
			Trace.WriteLine(new LogMessageInfo(TraceEventType.Warning, LoggingSource), message);
		}

		public static void LogWarn(string message, string loggingSource) {
			Trace.WriteLine(new LogMessageInfo(TraceEventType.Warning, loggingSource), message);
		}

		public static void LogWarn(string message, params object[] args) {
			LogWarn(string.Format(message, args));
		}

		public static void LogStart(string loggingSource = null, [CallerMemberName] string memberName = "",
			[CallerLineNumber] int lineNumber = 0) {
			Trace.WriteLine(new LogMessageInfo(TraceEventType.Start, loggingSource ?? LoggingSource),
				$"Line:{lineNumber} {memberName}");
		}

		/// <summary>
		/// Pairs with LogStart, using the same fallback and message format.
		/// </summary>
		public static void LogStop(string loggingSource = null, [CallerMemberName] string memberName = "",
			[CallerLineNumber] int lineNumber = 0) {
			Trace.WriteLine(new LogMessageInfo(TraceEventType.Stop, loggingSource ?? LoggingSource),
				$"Line:{lineNumber} {memberName}");
		}
	}
}
