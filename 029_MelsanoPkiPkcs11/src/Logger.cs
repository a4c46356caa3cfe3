using System;

namespace Melsano.Pki.Pkcs11
{
    /// <summary>
    /// Logging infrastructure wrapper class.
    /// </summary>
    internal class Logger
    {
        /// <summary>
        /// Log an error.
        /// </summary>
        /// <param name="message">The message to log, with format items (similar to Console.WriteLine).</param>
        /// <param name="args">Format items to fill in the message.</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void Error(string message, params object[] args)
        {
            // Every public method calls log directly, so log always finds the original caller two
            // stack frames up.
            log(LogLevels.Error, null, message, args);
        }

        /// <summary>
        /// Log an error.
        /// </summary>
        /// <param name="exception">The <see cref="Exception"/> instance about the error being logged.</param>
        /// <param name="message">The message to log, with format items (similar to Console.WriteLine).</param>
        /// <param name="args">Format items to fill in the message.</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void Error(Exception exception, string message, params object[] args)
        {
            log(LogLevels.Error, exception, message, args);
        }

        /// <summary>
        /// Log a warning.
        /// </summary>
        /// <param name="message">The message to log, with format items (similar to Console.WriteLine).</param>
        /// <param name="args">Format items to fill in the message.</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void Warning(string message, params object[] args)
        {
            log(LogLevels.Warning, null, message, args);
        }

        /// <summary>
        /// Log a warning.
        /// </summary>
        /// <param name="exception">The <see cref="Exception"/> instance about the warning being logged.</param>
        /// <param name="message">The message to log, with format items (similar to Console.WriteLine).</param>
        /// <param name="args">Format items to fill in the message.</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void Warning(Exception exception, string message, params object[] args)
        {
            log(LogLevels.Warning, exception, message, args);
        }

        /// <summary>
        /// Log information.
        /// </summary>
        /// <param name="message">The message to log, with format items (similar to Console.WriteLine).</param>
        /// <param name="args">Format items to fill in the message.</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void Info(string message, params object[] args)
        {
            log(LogLevels.Info, null, message, args);
        }

        /// <summary>
        /// Log information.
        /// </summary>
        /// <param name="exception">The <see cref="Exception"/> instance about the information being logged.</param>
        /// <param name="message">The message to log, with format items (similar to Console.WriteLine).</param>
        /// <param name="args">Format items to fill in the message.</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void Info(Exception exception, string message, params object[] args)
        {
            log(LogLevels.Info, exception, message, args);
        }

        /// <summary>
        /// Trace a verbose message.
        /// </summary>
        /// <param name="message">The message to log, with format items (similar to Console.WriteLine).</param>
        /// <param name="args">Format items to fill in the message.</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void Trace(string message, params object[] args)
        {
            log(LogLevels.Trace, null, message, args);
        }

        /// <summary>
        /// Trace a verbose message.
        /// </summary>
        /// <param name="exception">The <see cref="Exception"/> instance about the tracing being logged.</param>
        /// <param name="message">The message to log, with format items (similar to Console.WriteLine).</param>
        /// <param name="args">Format items to fill in the message.</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void Trace(Exception exception, string message, params object[] args)
        {
            log(LogLevels.Trace, exception, message, args);
        }

        /// <summary>
        /// Main log method.
        /// </summary>
        /// <param name="level">The log level of the message.</param>
        /// <param name="exception">The <see cref="Exception"/> instance about the warning being logged.</param>
        /// <param name="messageFormat">The message to log, with format items (similar to Console.WriteLine).</param>
        /// <param name="args">Format items to fill in the message.</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void log(LogLevels level, Exception exception, string messageFormat, object[] args)
        {
            // With no logger set, nothing is formatted and the stack is not walked.
            var logger = PkiConfig.Logger;
            if (logger == null)
            {
                return;
            }
            // Figure the context
            var method = new System.Diagnostics.StackTrace().GetFrame(2).GetMethod();
            // Frame 0 is log, frame 1 is the public Logger method, and frame 2 is the caller.
            // NoInlining on these methods keeps that depth fixed.
            string context = string.Format("{0}.{1}", method.DeclaringType.FullName, method.Name);
            string message;
            try
            {
                // A bad format string or mismatched arguments must not break logging, so the raw
                // format is logged instead.
                message = string.Format(messageFormat, args);
            }
            catch
            {
                message = messageFormat;
            }
            if (exception != null)
            {
                // The full exception text, including its stack trace, goes after the message.
                message += string.Format("\r\nException:\r\n{0}", exception.ToString());
            }
            try
            {
                // Log it
                logger.Log(level, message.ToString(), context);
            }
            catch (Exception ex)
            {
                // A failing logger must not break the caller; its exception is kept for later
                // inspection instead of being thrown.
                PkiUtil.LastLogException = ex;
            }
        }
    }
}
