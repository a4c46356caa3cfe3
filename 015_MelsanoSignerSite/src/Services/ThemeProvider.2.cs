/*
 * Supplies the extra CSS for the active theme: only a line break for the default theme, otherwise
 * a rule that colors the loading spinner's cubes with the theme's primary color.
 */
using Melsano.Signer.Site.Classes;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;
using Melsano.Spa.Engine.Theme;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Services;

public class ThemeProvider : EngineThemeProvider
{
	public ThemeProvider(IOptions<GeneralConfig> generalConfig, IOptions<ThemesConfig> themesConfig, ILogger<ThemeProvider> logger) : base(generalConfig, themesConfig, logger)
	{
	}

	public override string GetThemeCss()
	{
		var themeCss = "\r\n"; // The reset.css is causing an unstyled elements on the first view, that fixes this.
		if (Value.Name != Constants.DefaultTheme.Name)
		{
			// Primary is appended after "#", so it holds bare hex digits, e.g. 1A73E8 gives
			// #1A73E8; !important overrides the spinner's own color.
			themeCss = ".sk-folding-cube .sk-cube:before {\r\n\tbackground-color: #" + Value.Primary + " !important;\r\n}";
		}
		return themeCss;
	}
}
