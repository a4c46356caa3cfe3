namespace Melsano.Spa.Engine;

/// <summary>
/// A failure while the engine registers its services or starts the application.
/// </summary>
public class EngineStartupException : Exception
{
    public EngineStartupException(string message, Exception? innerException = null)
        : base(message, innerException)
    {
    }
}
