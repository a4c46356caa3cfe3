/*
 * Holds one nullable Enabled flag, which may be true, false or absent.
 */
namespace Melsano.Signer.Api.Organizations
{
	public class OrganizationDatavalidSettingsModel
	{
		public bool? Enabled { get; set; }
	}
}
