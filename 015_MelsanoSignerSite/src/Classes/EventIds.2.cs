/*
 * Event ids numbered explicitly from 1 to 9, one per failure kind, so reordering members keeps
 * each id stable and none maps to the default 0.
 */
namespace Melsano.Signer.Site.Classes
{
    public enum EventIds
    {
        ValidationFailed = 1,
        GetCertificateWithKeyFailed = 2,
        BatchSignatureJobFailed = 3,
        BatchSignatureJobNotificationsFailed = 4,
        BatchElectronicSignatureJobFailed = 5,
        ChargeInvoiceJobFailed = 6,
        CheckInvoiceJobFailed = 7,
        CheckReceiptJobFailed = 8,
        CscClientServerCertificateRejected = 9
    }
}
