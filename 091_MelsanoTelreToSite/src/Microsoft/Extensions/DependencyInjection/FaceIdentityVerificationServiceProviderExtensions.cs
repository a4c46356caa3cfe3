using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Services.Bio.FaceIdentityVerification;

namespace Microsoft.Extensions.DependencyInjection;

public static class FaceIdentityVerificationServiceProviderExtensions
{
	/// <summary>
	/// Each provider's service is registered keyed by the provider (Services/ServicesStartup).
	/// </summary>
	public static IFaceIdentityVerificationService GetFaceIdentityVerificationService(this IServiceProvider serviceProvider, FaceIdentityVerificationProviders provider)
		=> serviceProvider.GetRequiredKeyedService<IFaceIdentityVerificationService>(provider);
}
