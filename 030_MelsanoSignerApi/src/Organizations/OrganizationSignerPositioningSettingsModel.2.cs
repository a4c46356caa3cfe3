/*
 * Organization-level signer positioning settings with a nullable enable flag and a nullable
 * positioning mode.
 */
namespace Melsano.Signer.Api.Organizations
{
	public class OrganizationSignerPositioningSettingsModel
	{
        public bool? Enabled { get; set; }

        public AutomaticSignaturePositioningModes? AutomaticPositioning { get; set; }
    }
}
