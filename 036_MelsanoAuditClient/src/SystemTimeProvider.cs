/*
 * Supplies the current local time, with its offset, through the time-provider abstraction.
 */
using System;
using Melsano.Abstractions;

namespace Melsano.Audit.Client
{
    internal class SystemTimeProvider : ITimeProvider
    {
        public DateTimeOffset Now => DateTimeOffset.Now;
    }
}
