/*
 * Sends messages at four levels to the logger set in PkiConfig.Logger, and does nothing when none
 * is set. Every public method passes its level and optional exception to one private routine. That
 * routine prefixes the caller's type and method name, fills in the format arguments, appends any
 * exception text, and hands the result on. An exception thrown by the logger is kept in
 * PkiUtil.LastLogException instead of reaching the caller.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Melsano.Pki {
	/// <summary>
	/// A simple helper class to log messages to Pki's logger
	/// </summary>
	internal static class Logger {

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void Error(string message, params object[] args) {
			log(LogLevels.Error, null, message, args);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void Error(Exception e, string message, params object[] args) {
			log(LogLevels.Error, e, message, args);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void Warning(string message, params object[] args) {
			log(LogLevels.Warning, null, message, args);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void Warning(Exception e, string message, params object[] args) {
			log(LogLevels.Warning, e, message, args);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void Info(string message, params object[] args) {
			log(LogLevels.Info, null, message, args);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void Info(Exception e, string message, params object[] args) {
			log(LogLevels.Info, e, message, args);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void Trace(string message, params object[] args) {
			log(LogLevels.Trace, null, message, args);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void Trace(Exception e, string message, params object[] args) {
			log(LogLevels.Trace, e, message, args);
		}


		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void log(LogLevels level, Exception e, string message, object[] args) {

			var l = PkiConfig.Logger;
			if (l == null) {
				return;
			}
			// Frame 0 is log and frame 1 is the public level method, so frame 2 is the code that
			// called Logger; NoInlining on each of these methods keeps that offset of two frames
			// from shifting.
			var method = new StackTrace().GetFrame(2).GetMethod();
			string classOrigin = string.Format("{0}.{1}: ", method.DeclaringType.FullName, method.Name);

			string messageInterpolated;
			try {
				messageInterpolated = string.Format(message, args);
			} catch {
				messageInterpolated = message; // No substitution: the format string did not work as such, possibly using "{0}" instead of "{1}" for instance
			}

			if (e != null) {
				messageInterpolated += string.Format("\r\n{0}", e);
			}

			// An exception from the configured logger stops here, so a faulty logger does not make
			// the calling operation fail.
			try {
				l.Log(level, messageInterpolated.ToString(), classOrigin);
			} catch (Exception ex) {
				PkiUtil.LastLogException = ex;
			}

		}

	}
}
