/*
 * Bridges the Melsano.Pki logger interface to Serilog. Configure installs an instance as
 * PkiConfig.Logger, and each Log call writes through a Serilog logger whose SourceContext is the
 * source name.
 */
using Melsano.Pki;
using Melsano.PkiExpress.Configuration;
using Serilog;
using System.Collections.Concurrent;

namespace Melsano.PkiExpress {
    /// <summary>
    /// Sends log output from Melsano.Pki to Serilog, with the library's source name used as
    /// SourceContext.
    /// </summary>
    internal class SerilogPkiLogger : Melsano.Pki.ILogger {
        /// <summary>
        /// Caches one contextual logger per source name; the concurrent dictionary lets several
        /// threads log at once.
        /// </summary>
        ConcurrentDictionary<string, Serilog.ILogger> loggers = new ConcurrentDictionary<string, Serilog.ILogger>();

        public static void Configure() {
            PkiConfig.Logger = new SerilogPkiLogger();
        }

        /// <summary>
        /// A cached logger is built from Log.Logger at its first use. Configure should therefore
        /// run after the Serilog setup, as Program does, or messages go to the earlier logger.
        /// </summary>
        public void Log(LogLevels level, string message, string source) {
            loggers
                .GetOrAdd(source, s => Serilog.Log.ForContext(Serilog.Core.Constants.SourceContextPropertyName, source, false))
                .Write(convertLogLevel(level), message);
        }

        public void Flush() { }

        /// <summary>
        /// Any level other than these four maps to Information.
        /// </summary>
        private static Serilog.Events.LogEventLevel convertLogLevel(LogLevels level) {
            switch (level) {
                case LogLevels.Trace: return Serilog.Events.LogEventLevel.Verbose;
                case LogLevels.Info: return Serilog.Events.LogEventLevel.Information;
                case LogLevels.Warning: return Serilog.Events.LogEventLevel.Warning;
                case LogLevels.Error: return Serilog.Events.LogEventLevel.Error;
            }
            return Serilog.Events.LogEventLevel.Information;
        }
    }
}
