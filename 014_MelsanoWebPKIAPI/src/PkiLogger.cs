/*
 * Routes library log calls to Util. The two trace levels go to Util.Trace and the warning and
 * error levels go to Util.Log, each with a severity word and formatted as message then scope. Any
 * other level is dropped.
 */
using Melsano.Pki;

namespace Melsano.WebPKI.API {
    internal class PkiLogger : ILogger {
        public void Log(LogLevels level, string scope, string message) {
            switch (level) {
                case LogLevels.TraceErr:
                    Util.Trace("exception: {0} {1}", message, scope);
                    break;
                case LogLevels.TraceVerb:
                    Util.Trace("trace: {0} {1}", message, scope);
                    break;
                case LogLevels.LogWarn:
                    Util.Log("warning: {0} {1}", message, scope);
                    break;
                case LogLevels.LogErr:
                    Util.Log("error: {0} {1}", message, scope);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Writes go straight to Util, so this class holds nothing to flush.
        /// </summary>
        public void Flush() {
            // do nothing...
        }
    }
}
