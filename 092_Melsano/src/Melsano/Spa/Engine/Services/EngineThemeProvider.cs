using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.Options;

namespace Melsano.Spa.Engine.Services;

/// <summary>
/// The theme named by General:Theme among the configured themes, else the default theme.
/// </summary>
public class EngineThemeProvider : IThemeProvider
{
    private readonly IOptions<GeneralConfig> generalConfig;
    private readonly IOptions<ThemesConfig> themesConfig;

    public EngineThemeProvider(IOptions<GeneralConfig> generalConfig, IOptions<ThemesConfig> themesConfig)
    {
        this.generalConfig = generalConfig;
        this.themesConfig = themesConfig;
    }

    /// <summary>For sites' theme providers, which pass their logger.</summary>
    public EngineThemeProvider(IOptions<GeneralConfig> generalConfig, IOptions<ThemesConfig> themesConfig, ILogger logger)
        : this(generalConfig, themesConfig)
    {
        Logger = logger;
    }

    protected ILogger? Logger { get; }

    public Theme Value
    {
        get
        {
            var themes = themesConfig.Value;
            var name = generalConfig.Value.Theme;
            return (string.IsNullOrEmpty(name) ? null : themes.Themes?.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase)))
                ?? themes.Default
                ?? themes.Themes?.FirstOrDefault()
                ?? new Theme(string.Empty, "203458", "e94e24");
        }
    }

    public virtual string GetThemeCss()
    {
        var theme = Value;
        return $":root{{--base-color:#{theme.Primary};--accent-color:#{theme.Accent};}}";
    }
}
