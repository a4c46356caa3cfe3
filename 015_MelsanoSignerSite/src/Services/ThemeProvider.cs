/*
 * Produces extra CSS for the active theme. For any theme other than the default, it recolours the
 * loading spinner's cubes with the theme's primary colour; for the default theme it returns only a
 * line break.
 */
using Melsano.Signer.Site.Classes;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Services
{
	public class ThemeProvider : EngineThemeProvider
	{
		public ThemeProvider(IOptions<GeneralConfig> generalConfig, IOptions<ThemesConfig> themesConfig, ILogger<ThemeProvider> logger)
			: base(generalConfig, themesConfig, logger)
		{
		}

		public override string GetThemeCss()
		{
			var spinnerCss = "\r\n";

			if (this.Value.Name != Constants.DefaultTheme.Name) {
				// Doubled braces are literal braces in the interpolated string. For example, a
				// Primary of 336699 yields background-color: #336699.
				spinnerCss = $".sk-folding-cube .sk-cube:before {{\r\n\tbackground-color: #{this.Value.Primary} !important;\r\n}}";
			}

			return spinnerCss;
		}
	}
}
