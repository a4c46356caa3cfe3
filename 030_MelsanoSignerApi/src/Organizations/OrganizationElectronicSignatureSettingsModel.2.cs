/*
 * Electronic signature setting; the nullable flag lets the value be absent.
 */
namespace Melsano.Signer.Api.Organizations
{
	public class OrganizationElectronicSignatureSettingsModel
	{
		public bool? Enabled { get; set; }
	}
}
