/*
 * Ids for the recurring jobs, with explicit values 1 through 13 and no zero member, so
 * default(RecurringJobs) matches none of them.
 */
namespace Melsano.Signer.Site.Jobs;

public enum RecurringJobs
{
    CloseInvoices = 1,
    FetchInvoices = 2,
    FetchReceipts = 3,
    ScheduleReminders = 4,
    NotificationCleanup = 5,
    SynchronizeIdentifiers = 6,
    CleanupFailedHangfireJobs = 7,
    CloudSignatureSessionCleanup = 8,
    CheckInstanceSignatureCertificateExpiration = 9,
    WebhookDeliveryCleanup = 10,
    WebhookSettingsImport = 11,
    WebhookUnavailabilityAlert = 12,
    PaymentGatewayOperationCleanup = 13
}
