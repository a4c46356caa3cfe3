/*
 * A nullable Enabled flag and an optional automatic positioning mode.
 */
namespace Melsano.Signer.Api.Organizations
{
	public class OrganizationSignerPositioningSettingsModel
	{
		public bool? Enabled { get; set; }

		public AutomaticSignaturePositioningModes? AutomaticPositioning { get; set; }
	}
}
