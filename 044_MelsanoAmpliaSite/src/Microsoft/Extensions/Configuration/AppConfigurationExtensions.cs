using System.Linq;
using Microsoft.Extensions.Configuration.EnvironmentVariables;

namespace Microsoft.Extensions.Configuration;

public static class AppConfigurationExtensions
{
    /// <summary>
    /// Add <paramref name="path"/> to the app configuration, BEFORE environment variables
    /// </summary>
    public static IConfigurationBuilder AddIniFileBeforeEnvironmentVariables(
        this IConfigurationBuilder builder, string path, bool optional, bool reloadOnChange)
    {
        //Insert the really file
        builder.AddIniFile(path, optional, reloadOnChange);

        // Find the EnvironmentVariable source
        var envVarSource = builder.Sources.FirstOrDefault(s => s.GetType() == typeof(EnvironmentVariablesConfigurationSource));

        // Later sources win, so moving the INI file before environment variables lets environment
        // variables override its values. With no environment variable source, the INI file stays
        // last and overrides every earlier source.
        if (envVarSource is not null)
        {
            // remove INI file that was just added...
            var lastSource = builder.Sources.Last();
            // AddIniFile appends, so the INI source is always the last entry here.
            builder.Sources.RemoveAt(builder.Sources.Count - 1);

            // ... and add it before the EnvironmentVariable source.
            builder.Sources.Insert(builder.Sources.IndexOf(envVarSource), lastSource);
        }

        return builder;
    }
}
