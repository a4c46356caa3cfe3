/*
 * Adds the djp theme to the theme list every time ThemesConfig is configured.
 */
using Microsoft.Extensions.Options;
using Melsano.Spa.Engine.Configuration;

namespace Melsano.AmpliaRegNg.Site.Configuration;

public class ThemesConfigurator : IConfigureOptions<ThemesConfig>
{
    public void Configure(ThemesConfig options)
    {
        // Appends to the existing list, leaving any themes already there in place.
        options.Themes.Add(new Theme("djp", "015a58", "ef8021"));
    }
}
