namespace Melsano.Spa.Engine.Services;

/// <summary>
/// Values put into the SPA's default page (index.html) for one request, by placeholder name.
/// </summary>
public class SpaDefaultPageParameters
{
    public Dictionary<string, string> Values { get; } = new();
}
