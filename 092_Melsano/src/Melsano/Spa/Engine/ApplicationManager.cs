using System.Reflection;

namespace Melsano.Spa.Engine;

/// <summary>
/// Holds what the engine knows about the host application, such as its assembly.
/// </summary>
public class ApplicationManager
{
    /// <summary>
    /// The host application's assembly (that of its business service).
    /// </summary>
    public Assembly AppAssembly { get; set; } = Assembly.GetEntryAssembly()!;
}
