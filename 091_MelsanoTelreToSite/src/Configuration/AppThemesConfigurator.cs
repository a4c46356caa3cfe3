/*
 * Adds one extra theme, creating the theme list first if earlier configuration left it null.
 */
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.Options;

namespace Melsano.TelreTo.Site.Configuration;

public class AppThemesConfigurator :
    IConfigureOptions<ThemesConfig>
{
    public void Configure(ThemesConfig options)
    {
        (options.Themes ??= new ()).AddRange(
        [
            new Theme("pgp", "2a4070", "0aa14e"),
        ]);
    }
}
