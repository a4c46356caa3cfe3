namespace Melsano.AmpliaReg.Api.AgreementSignature
{
    /// <summary>
    /// Requisição que encerra a captura de assinatura do contrato
    /// </summary>
    public class CompleteAgreementSignatureRequest
    {
        /// <summary>
        /// The same Secret field as the start request. No token is sent back.
        /// </summary>
        public string Secret { get; set; }
    }
}
