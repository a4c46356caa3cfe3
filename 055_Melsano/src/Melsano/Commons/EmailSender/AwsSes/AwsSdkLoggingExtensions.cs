/*
 * Routes the AWS SDK's own log into Microsoft.Extensions.Logging. ConfigureAWSSDKLogging switches
 * the SDK to System.Diagnostics output and attaches a listener that writes every trace message as
 * a debug entry under the "Amazon" category.
 */
using System.Diagnostics;
using Amazon;
using Microsoft.Extensions.Logging;

namespace Melsano.Commons.EmailSender.AwsSes
{
    /// <summary>
    /// Sends the AWS SDK's own log (System.Diagnostics trace source "Amazon") to the application's loggers.
    /// </summary>
    internal static class AwsSdkLoggingExtensions
    {
        public static void ConfigureAWSSDKLogging(this ILoggerFactory loggerFactory)
        {
            // AWSConfigs is static and process-wide, so this affects every AWS client in the
            // process.
            AWSConfigs.LoggingConfig.LogTo = LoggingOptions.SystemDiagnostics;
            AWSConfigs.AddTraceListener("Amazon", new LoggerTraceListener(loggerFactory.CreateLogger("Amazon")));
        }

        private class LoggerTraceListener : TraceListener
        {
            private readonly ILogger logger;

            public LoggerTraceListener(ILogger logger) => this.logger = logger;

            /// <summary>
            /// Write and WriteLine each produce a separate debug entry, so a line written in pieces
            /// shows up as several entries.
            /// </summary>
            public override void Write(string message) => this.logger.LogDebug(message);

            public override void WriteLine(string message) => this.logger.LogDebug(message);
        }
    }
}
