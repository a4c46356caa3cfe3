/*
 * Binds SMS sender options from a configuration section, reading a child section for each named
 * instance.
 */
namespace Melsano.Amplia.Site.Configuration;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;

public class AppSmsSenderConfigurator(IConfigurationSection configSection)
    : IConfigureNamedOptions<AppSmsSenderOptions>
{
    public void Configure(AppSmsSenderOptions options) => Configure(Options.DefaultName, options);

    public void Configure(string? name, AppSmsSenderOptions options)
    {
        // Options.DefaultName is empty, so default options bind the whole section.
        IConfigurationSection subSection = string.IsNullOrEmpty(name) ? configSection : configSection.GetSection(name);

        // A missing section leaves the options unchanged.
        if (subSection.Exists())
            subSection.Bind(options);
    }
}
