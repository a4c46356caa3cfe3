namespace Melsano.AmpliaReg.Api.Signature
{
    /// <summary>
    /// Requisição que inicia a captura de dados de assinatura
    /// </summary>
    public class StartSignatureRequest
    { 
        /// <summary>
        /// O certificado de assinatura do cliente que será utilizado
        /// para verificar o arquivo de assinatura obtido
        /// </summary>
        public byte[] Certificate { get; set; }
    }
}
