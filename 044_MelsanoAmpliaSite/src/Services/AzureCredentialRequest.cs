/*
 * Holds the app, tenant, secret, thumbprint and managed identity flag that AzureCredentialFactory
 * reads.
 */
namespace Melsano.Amplia.Site.Services
{
	public sealed class AzureCredentialRequest
	{
		public string? AppId { get; init; }

		public string? TenantId { get; init; }

		public string? AppKey { get; init; }

		public string? CertThumb { get; init; }

		public bool UseManagedIdentity { get; init; }
	}
}
