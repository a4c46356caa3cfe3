using Microsoft.Extensions.Localization;

namespace Melsano.Spa.Engine.Services;

/// <summary>
/// A string localizer that looks a name up first in the host application's resources (so a site can override
/// the engine's texts) and then in the engine's own.
/// </summary>
public class EngineOverridableStringLocalizer : IStringLocalizer
{
    private readonly IStringLocalizer? overrideLocalizer;
    private readonly IStringLocalizer engineLocalizer;

    public EngineOverridableStringLocalizer(IStringLocalizer? overrideLocalizer, IStringLocalizer engineLocalizer)
    {
        this.overrideLocalizer = overrideLocalizer;
        this.engineLocalizer = engineLocalizer;
    }

    public LocalizedString this[string name]
    {
        get
        {
            var value = overrideLocalizer?[name];
            return value != null && !value.ResourceNotFound ? value : engineLocalizer[name];
        }
    }

    public LocalizedString this[string name, params object[] arguments]
    {
        get
        {
            var value = overrideLocalizer?[name, arguments];
            return value != null && !value.ResourceNotFound ? value : engineLocalizer[name, arguments];
        }
    }

    public IEnumerable<LocalizedString> GetAllStrings(bool includeParentCultures)
    {
        var all = engineLocalizer.GetAllStrings(includeParentCultures).ToDictionary(s => s.Name);
        if (overrideLocalizer != null)
        {
            foreach (var s in overrideLocalizer.GetAllStrings(includeParentCultures))
            {
                all[s.Name] = s;
            }
        }
        return all.Values;
    }
}
