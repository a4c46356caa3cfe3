/*
 * Forwards a log entry to the Android system log, using the source as the tag and choosing the
 * call by level; the timestamp is ignored.
 */
using System;
using Android.Util;

namespace Melsano.Xam.XLogger
{
    class CrossLogger : ICrossLogger
    {
        public void Log(LogLevels level, DateTimeOffset timestamp, String source, String message)
        {
            // A level outside the five named values matches no case and writes nothing.
            switch (level)
            {
                case LogLevels.Trace:
                    // Trace maps to Verbose, the lowest Android level.
                    Android.Util.Log.Verbose(source, message);
                    break;
                case LogLevels.Debug:
                    Android.Util.Log.Debug(source, message);
                    break;
                case LogLevels.Info:
                    Android.Util.Log.Info(source, message);
                    break;
                case LogLevels.Warn:
                    Android.Util.Log.Warn(source, message);
                    break;
                case LogLevels.Error:
                    Android.Util.Log.Error(source, message);
                    break;
            }
        }
    }
}
