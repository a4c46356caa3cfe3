using Melsano.Abstractions;

namespace Melsano.Spa.Engine.Services;

/// <summary>
/// The engine's clock: the system's current time (each library that uses ITimeProvider keeps such a class of its own).
/// </summary>
internal class SystemTimeProvider : ITimeProvider
{
    public DateTimeOffset Now => DateTimeOffset.Now;
}
