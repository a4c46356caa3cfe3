/*
 * Adds an INI file as a configuration source. If an environment-variables source is already
 * registered, the INI source is moved directly ahead of it, so that environment variables, coming
 * later, still override INI values.
 */
using Microsoft.Extensions.Configuration.EnvironmentVariables;
using System.Linq;

namespace Microsoft.Extensions.Configuration;

public static class AppConfigurationExtensions
{
    public static IConfigurationBuilder AddIniFileBeforeEnvironmentVariables(this IConfigurationBuilder builder, string path, bool optional, bool reloadOnChange)
    {
        builder.AddIniFile(path, optional, reloadOnChange);

        var environmentVariablesConfigurationSource = builder.Sources.FirstOrDefault(s => s.GetType() == typeof(EnvironmentVariablesConfigurationSource));

        if (environmentVariablesConfigurationSource != null)
        {
            // AddIniFile appends, so the INI source is last. It is removed before IndexOf runs so
            // the insertion index stays correct.
            var iniFileSource = builder.Sources.Last();
            builder.Sources.RemoveAt(builder.Sources.Count - 1);
            builder.Sources.Insert(builder.Sources.IndexOf(environmentVariablesConfigurationSource), iniFileSource);
        }

        return builder;
    }
}
