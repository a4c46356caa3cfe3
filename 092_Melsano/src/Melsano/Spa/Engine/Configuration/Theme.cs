namespace Melsano.Spa.Engine.Configuration;

/// <summary>
/// A colour theme: its name and the primary and accent colours (hex, without '#').
/// </summary>
public class Theme
{
    public string Name { get; set; }
    public string Primary { get; set; }
    public string Accent { get; set; }

    public Theme()
    {
    }

    public Theme(string name, string primary, string accent)
    {
        Name = name;
        Primary = primary;
        Accent = accent;
    }
}
