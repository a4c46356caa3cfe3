namespace Melsano.AmpliaReg.Api.Order
{
    /// <summary>
    /// The CSR travels as a string, unlike the certificate byte fields elsewhere.
    /// </summary>
    public class IssueCertificateRequest
    {
        /// <summary>
        /// Dados da solicitação do certificado em PKCS#10 PEM Base64.
        /// </summary>
        public string Csr { get; set; }
    }
}
