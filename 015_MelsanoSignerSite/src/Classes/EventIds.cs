namespace Melsano.Signer.Site.Classes;

/// <summary>
/// The numbers are fixed and start at 1, so default(EventIds), which is 0, names no event. Keep
/// every existing number: entries already logged carry it, and reusing one would merge two failure
/// kinds under one id. ChargeInvoiceJobFailed and CheckInvoiceJobFailed share a description but
/// keep separate ids, so each job's failures can be filtered apart.
/// </summary>
public enum EventIds : int
{
    /// <summary>
    /// Falha em uma validação que impediu o processo de continuidade
    /// Os logs desse tipo são relacionados a uma ação disparada pelo usuário entao apenas essa ação será impedida e o sistema continua normalmente
    /// </summary>
    ValidationFailed = 1,
    /// <summary>
    /// Corresponde a falha em alguma etapa do carregamento do certificado desde a seleção da
    /// de qual source buscar o certificado (TrustServices ou Cloudhub), carregamento do cliente,
    /// entretenção da sessão, e consulta do certificado.
    /// </summary>
    GetCertificateWithKeyFailed = 2,
    /// <summary>
    /// Falhas relacionadas ao job de assinatura de lote.
    /// A partir de uma falha deste logs será necessário rever o estado das subscription da assinatura do lote em questão.
    /// </summary>
    BatchSignatureJobFailed = 3,
    /// <summary>
    /// Na assinatura em lote quando a mesma e concluida é feito o envio do email/sms/whatsapp.
    /// A solucao ate o momento é refazer o envio das notificacoes dos documentos que enviarem o erro
    /// </summary>
    BatchSignatureJobNotificationsFailed = 4,
    /// <summary>
    /// Falhas relacionadas ao job de assinatura de lote.
    /// A partir de uma falha deste logs será necessário rever o estado das subscription da assinatura do lote em questão.
    /// </summary>
    BatchElectronicSignatureJobFailed = 5,
    /// <summary>
    /// Log para controle  de falha ou mudança de comportamento do processamento de fechamento de fatura
    /// </summary>
    ChargeInvoiceJobFailed = 6,
    /// <summary>
    /// Log para controle  de falha ou mudança de comportamento do processamento de fechamento de fatura
    /// </summary>
    CheckInvoiceJobFailed = 7,

    /// <summary>
    /// The ids run without gaps, so a new event takes the next number.
    /// </summary>
    CheckReceiptJobFailed = 8,

    /// <summary>
    /// Configuration.CloudSignatureProcesses.RejectUnauthenticServerCertificates === true and the RemoteCertificateValidationCallback encountered an error or
    /// base validation returned false. Such cases are unable to continue so must fail and notify.
    /// </summary>
    CscClientServerCertificateRejected = 9,
    /// <summary>
    /// The payment gateway job failed to charge an enqueued invoice with the customer's card token.
    /// </summary>
    PaymentGatewayJobRunChargeEnqueuedTokenJobFailed = 10
}
