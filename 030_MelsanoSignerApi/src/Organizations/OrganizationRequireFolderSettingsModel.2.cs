/*
 * Require-folder setting; the nullable flag lets the value be absent.
 */
namespace Melsano.Signer.Api.Organizations
{
	public class OrganizationRequireFolderSettingsModel
	{
		public bool? Enabled { get; set; }
	}
}
