/*
 * Carries the agreement Secret that starts agreement signature capture.
 */
namespace Melsano.AmpliaReg.Api.AgreementSignature
{
    public class StartAgreementSignatureRequest
    {
        public string Secret { get; set; }
    }
}
