// Stand-in for Android logcat: 086's own CrossLogger (src/XLogger/CrossLogger.cs) writes to Android.Util.Log,
// which needs the Android workload. This one takes its place off Android and writes the same lines to stderr.
using System;

namespace Melsano.Xam.XLogger
{
    class CrossLogger : ICrossLogger
    {
        public void Log(LogLevels level, DateTimeOffset timestamp, String source, String message)
        {
            Console.Error.WriteLine($"{timestamp:O} {level} {source}: {message}");
        }
    }
}
