/*
 * Cloud signature session settings; both fields are nullable, so either may be absent.
 */
namespace Melsano.Signer.Api.Organizations
{
	public class OrganizationCloudSignatureSessionSettingsModel
	{
		public bool? Enabled { get; set; }
		public int? DurationMinutes { get; set; }
	}
}
