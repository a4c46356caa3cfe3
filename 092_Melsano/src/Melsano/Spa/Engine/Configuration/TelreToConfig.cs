namespace Melsano.Spa.Engine.Configuration;

/// <summary>
/// The "TelreTo" section, registered by the engine for the sites that read it; the engine itself reads no member.
/// </summary>
public class TelreToConfig
{
}
