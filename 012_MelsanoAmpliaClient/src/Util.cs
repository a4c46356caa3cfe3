/*
 * Turns an optional delay in milliseconds into an absolute local time; null stays null, and 60000
 * gives one minute from now.
 */
using System;

namespace Melsano.Amplia.Client
{
    internal static class Util
    {
        public static DateTimeOffset? GetTimeFromNow(long? miliseconds)
        {
            return miliseconds == null ? null : DateTimeOffset.Now.AddMilliseconds(miliseconds.Value);
        }
    }
}
