/*
 * Holds a client CPF and a preview link for an agreement secret.
 */
namespace Melsano.AmpliaReg.Api.AgreementSignature
{
    public class ValidateAgreementSecretResponse
    {
        public string ClientCpf { get; set; }
        public string PreviewLink { get; set; }
    }
}
