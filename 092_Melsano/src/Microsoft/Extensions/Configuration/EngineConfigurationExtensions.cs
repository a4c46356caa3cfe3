/*
 * Places a configuration source just ahead of the environment-variables source, so environment
 * variables still override its values, since later sources win. The JSON and INI helpers hand
 * their add call to the general method, which runs it and then moves the source it appended.
 */
using Microsoft.Extensions.Configuration.EnvironmentVariables;
using System;
using System.Linq;

namespace Microsoft.Extensions.Configuration
{
    public static class EngineConfigurationExtensions
    {
        public static IConfigurationBuilder AddJsonFileBeforeEnvironmentVariables(this IConfigurationBuilder builder, string path, bool optional, bool reloadOnChange)
        {
            return builder.AddBeforeEnvironmentVariables(b => b.AddJsonFile(path, optional, reloadOnChange));
        }

        public static IConfigurationBuilder AddIniFileBeforeEnvironmentVariables(this IConfigurationBuilder builder, string path, bool optional, bool reloadOnChange)
        {
            return builder.AddBeforeEnvironmentVariables(b => b.AddIniFile(path, optional, reloadOnChange));
        }

        public static IConfigurationBuilder AddBeforeEnvironmentVariables(this IConfigurationBuilder builder, Action<IConfigurationBuilder> addAction)
        {
            addAction(builder);
            // Only the exact environment-variables type matches. When none is registered, the new
            // source stays last.
            var sourceToRemove = builder.Sources.FirstOrDefault(s => s.GetType() == typeof(EnvironmentVariablesConfigurationSource));
            if (sourceToRemove != null)
            {
                // Only the last source is moved. For example, [A, Env, B] plus J gives [A, Env, B,
                // J]. Removing J and inserting at Env's index 1 gives [A, J, Env, B].
                var currentSource = builder.Sources.Last();
                builder.Sources.RemoveAt(builder.Sources.Count - 1);
                builder.Sources.Insert(builder.Sources.IndexOf(sourceToRemove), currentSource);
            }
            return builder;
        }
    }
}
