namespace Melsano.AmpliaReg.Api.Order
{
    /// <summary>
    /// All four flags default to false when omitted, and any combination may be set together.
    /// </summary>
    public class IssueOptions
    {
        /// <summary>
        /// Exibe QRCode no resultado da emissão (disponível na subscription)
        /// </summary>
        public bool QRCode { get; set; }
        /// <summary>
        /// Link para visualização de certificado na emissão local (disponível na subscription)
        /// </summary>
        public bool Local { get; set; }
        /// <summary>
        /// Envia o link de emissão para o e-mail do cliente (requer configuração de SMTP)
        /// </summary>
        public bool SendEmail { get; set; }
        /// <summary>
        /// Envia o link de emissão para o Telefone do cliente (requer o serviço que realiza o envio de SMS - SMS as a Service)
        /// </summary>
        public bool SendSms { get; set; }
    }
}
