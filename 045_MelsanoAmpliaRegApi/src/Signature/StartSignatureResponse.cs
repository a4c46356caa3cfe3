namespace Melsano.AmpliaReg.Api.Signature
{
    /// <summary>
    /// Holds only the token. No order data is returned at this step.
    /// </summary>
    public class StartSignatureResponse
    {
        /// <summary>
        /// O token que deve ser utilizado na RestFingers REST API
        /// Para mais informações consulte a documentação da Rest Fingers.
        /// </summary>
        public string Token { get; set; }
    }
}
