using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Configuration.EnvironmentVariables;

namespace Microsoft.Extensions.Configuration;

public static class AppConfigurationExtensions {

    /// <summary>
    /// Adds the ini file to the end of the key-value pairs set, but before the environment variables,
    /// so the env variables have priority over this ini file
    /// </summary>
    /// <param name="builder"></param>
    /// <param name="path"></param>
    /// <param name="optional"></param>
    /// <param name="reloadOnChange"></param>
    /// <returns></returns>
    public static IConfigurationBuilder AddIniFileBeforeEnvironmentVariables(this IConfigurationBuilder builder, string path, bool optional, bool reloadOnChange) {
        builder.AddIniFile(path, optional, reloadOnChange);

        var envVarsSrc = builder.Sources.FirstOrDefault(s => s.GetType() == typeof(EnvironmentVariablesConfigurationSource));
        if (envVarsSrc != null) {
            // move current to before environment variables
            var lastSrc = builder.Sources.Last();
            builder.Sources.RemoveAt(builder.Sources.Count - 1);

            // The INI source is taken from the end and reinserted at the env source's index,
            // pushing env one slot later; later sources win, so env values still override the
            // file. With no env source the file simply stays last.
            builder.Sources.Insert(builder.Sources.IndexOf(envVarsSrc), lastSrc);
        }
        return builder;
    }
}
