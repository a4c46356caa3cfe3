namespace Melsano.AmpliaReg.Api.AgreementSignature
{
    /// <summary>
    /// The same single-token shape as StartSignatureResponse.
    /// </summary>
    public class StartAgreementSignatureResponse
    {
        /// <summary>
        /// O token que deve ser utilizado na RestFingers REST API
        /// Para mais informações consulte a documentação da Rest Fingers.
        /// </summary>
        public string Token { get; set; }
    }
}
