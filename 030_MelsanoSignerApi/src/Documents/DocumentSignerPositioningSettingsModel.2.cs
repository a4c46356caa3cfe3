/*
 * Per-document signer positioning settings; both properties are nullable, so either can be absent.
 */
namespace Melsano.Signer.Api.Documents
{
	public class DocumentSignerPositioningSettingsModel
	{
        public bool? SignerPositioningEnabled { get; set; }

        public AutomaticSignaturePositioningModes? AutomaticSignaturePositioning { get; set; }
    }
}
