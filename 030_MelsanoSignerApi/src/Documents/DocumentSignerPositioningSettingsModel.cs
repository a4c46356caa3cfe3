/*
 * Both settings are nullable, so a request can carry either one, both or neither.
 */
namespace Melsano.Signer.Api.Documents
{
    public class DocumentSignerPositioningSettingsModel
    {
        public bool? SignerPositioningEnabled { get; set; }
        public AutomaticSignaturePositioningModes? AutomaticSignaturePositioning { get; set; }
    }
}
