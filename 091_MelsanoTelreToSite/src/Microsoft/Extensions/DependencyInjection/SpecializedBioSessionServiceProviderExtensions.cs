using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Services.Bio;

namespace Microsoft.Extensions.DependencyInjection;

public static class SpecializedBioSessionServiceProviderExtensions
{
	/// <summary>
	/// Each session type's service is registered keyed by the type (Services/ServicesStartup). An
	/// optional lookup gives null for a type with no service; otherwise a missing one throws.
	/// </summary>
	public static ISpecializedBioSessionService GetSpecializedBioSessionService(this IServiceProvider serviceProvider, BioSessionTypes type, bool optional = false)
		=> optional
			? serviceProvider.GetKeyedService<ISpecializedBioSessionService>(type)
			: serviceProvider.GetRequiredKeyedService<ISpecializedBioSessionService>(type);
}
