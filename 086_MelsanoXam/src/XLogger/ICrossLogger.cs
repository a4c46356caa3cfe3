using System;

namespace Melsano.Xam.XLogger
{
    /// <summary>
    /// Cross-Platform logging.
    /// </summary>
    public interface ICrossLogger
    {
        /// <summary>
        /// Logs report: here implementation depended.
        /// </summary>
        void Log(LogLevels level, DateTimeOffset timestamp, String source, String message);
    }
}
