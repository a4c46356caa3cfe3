/*
 * Two nullable flags, each of which may be true, false or absent.
 */
namespace Melsano.Signer.Api.Organizations
{
	public class OrganizationElectronicSignatureSettingsModel
	{
		public bool? Enabled { get; set; }
		public bool? CustomAuthenticationEnabled { get; set; }
	}
}
