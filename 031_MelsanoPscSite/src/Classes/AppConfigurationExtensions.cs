using Microsoft.Extensions.Configuration.EnvironmentVariables;

namespace Melsano.Psc.Site.Classes;

public static class AppConfigurationExtensions
{
	/// <summary>
	/// Adds an INI file so that environment variables still override it. Sources later in the list
	/// win over earlier ones.
	/// </summary>
	public static IConfigurationBuilder AddIniFileBeforeEnvironmentVariables(this IConfigurationBuilder builder, string path, bool optional, bool reloadOnChange)
	{
		// Add INI file source
		builder.AddIniFile(path, optional, reloadOnChange);

		// Get reference to environment variables configurarion source (if any)
		var envVarConfigSource = builder.Sources.FirstOrDefault(s => s.GetType() == typeof(EnvironmentVariablesConfigurationSource));
		// With no environment-variable source yet, the INI file stays last. Environment variables
		// added afterwards still override it.
		if (envVarConfigSource != null) {
			// Remove the last source, that is the one just added
			var lastSource = builder.Sources.Last();
			// The exact-type match means only the first environment-variable source is used as the
			// anchor.
			builder.Sources.RemoveAt(builder.Sources.Count - 1);

			// Reinsert the last source right before the environment variables source
			builder.Sources.Insert(builder.Sources.IndexOf(envVarConfigSource), lastSource);
		}

		return builder;
	}
}
