using Melsano.Signer.Site.Jobs.Reports;
using Microsoft.Extensions.DependencyInjection;

namespace Melsano.Signer.Site.Jobs;

/// <summary>
/// JobsStartup
/// </summary>
public static class JobsStartup
{
    /// <summary>
    /// AddJobs
    /// </summary>
    public static IServiceCollection AddJobs(this IServiceCollection services)
    {
        // Each job is registered as scoped, so a job and the services it depends on get one
        // instance per scope rather than one shared for the whole process.
        services.AddScoped<IDeleteBlobJob, DeleteBlobJob>();
        services.AddScoped<INotifyJob, NotifyJob>();
        services.AddScoped<IUpdateUsersAccessJob, UpdateUsersAccessJob>();
#if NOTARIZE_JOB // NotarizeJob is out (030 FlowActionModel members of another version); nothing enqueues it
        services.AddScoped<INotarizeJob, NotarizeJob>();
#endif
        services.AddScoped<IDeleteSignatureProcessJob, DeleteSignatureProcessJob>();
        services.AddScoped<IWebhookJob, WebhookJob>();
        services.AddScoped<ICloseInvoiceJob, CloseInvoiceJob>();
        services.AddScoped<IGenerateGatewayInvoiceJob, GenerateGatewayInvoiceJob>();
        services.AddScoped<IGenerateDocumentsJob, GenerateDocumentsJob>();
        services.AddScoped<IBatchSignatureJob, BatchSignatureJob>();
        services.AddScoped<IBatchElectronicSignatureJob, BatchElectronicSignatureJob>();
        services.AddScoped<ICreateContactJob, CreateContactJob>();
        services.AddScoped<IRestoreDocumentsJob, RestoreDocumentsJob>();
        services.AddScoped<IDocumentUserDenormalizationJob, DocumentUserDenormalizationJob>();
        services.AddScoped<IMeetingJob, MeetingJob>();
        services.AddScoped<IExpireDocumentJob, ExpireDocumentJob>();
        services.AddScoped<IReprocessFailedDocumentExpirationsJob, ReprocessFailedDocumentExpirationsJob>();
        services.AddScoped<IRefundPixPaymentJob, RefundPixPaymentJob>();
        services.AddScoped<ICancelTelrivikSessionsJob, CancelTelrivikSessionsJob>();
        services.AddScoped<IFolderReportJob, FolderReportJob>();
        services.AddScoped<ITermsOfUseReportJob, TermsOfUseReportJob>();
        services.AddScoped<IUserDocumentsReportJob, UserDocumentsReportJob>();
        services.AddScoped<IOrganizationDocumentsReportJob, OrganizationDocumentsReportJob>();
        services.AddScoped<ISubscriptionsInvoicesReportJob, SubscriptionsInvoicesReportJob>();
        services.AddScoped<ISynchronizeIdentifiersJob, SynchronizeIdentifiersJob>();
        services.AddScoped<IPaymentGatewayJob, PaymentGatewayJob>();
        services.AddScoped<ICheckInvoicesToCloseJob, CheckInvoicesToCloseJob>();
        services.AddScoped<IReceiptGatewayJob, ReceiptGatewayJob>();
        services.AddScoped<IReminderJob, ReminderJob>();
        services.AddScoped<INotificationCleanupJob, NotificationCleanupJob>();
        services.AddScoped<ICleanupFailedHangfireJobsJob, CleanupFailedHangfireJobsJob>();
        services.AddScoped<ICloudSignatureSessionCleanupJob, CloudSignatureSessionCleanupJob>();
        // Jobs that AppInitializer schedules or the services enqueue by their interface, which
        // Hangfire resolves from the container.
        services.AddScoped<IWebhookBulkResendJob, WebhookBulkResendJob>();
        services.AddScoped<IWebhookDeliveryCleanupJob, WebhookDeliveryCleanupJob>();
        services.AddScoped<IWebhookSettingsImportJob, WebhookSettingsImportJob>();
        services.AddScoped<IWebhookUnavailabilityAlertJob, WebhookUnavailabilityAlertJob>();
        services.AddScoped<IPaymentGatewayOperationCleanupJob, PaymentGatewayOperationCleanupJob>();
        services.AddScoped<ICreateDocumentsReportIndexJob, CreateDocumentsReportIndexJob>();
        services.AddScoped<ICreateNotificationFailuresIndexJob, CreateNotificationFailuresIndexJob>();
        services.AddScoped<ICheckInstanceSignatureCertificateExpirationJob, CheckInstanceSignatureCertificateExpirationJob>();
#if NOTIFY_COMPLETED_ACTIONS_JOB // NotifyCompletedActionsJob is out, another version's (Document.Owner/CustomFields, MailHelper); nothing enqueues it
        services.AddScoped<INotifyCompletedActionsJob, NotifyCompletedActionsJob>();
#endif
        services.AddScoped<IRestorationBatchJob, RestorationBatchJob>();

        // Returning the same collection lets this call be chained with other service registrations
        // at startup.
        return services;
    }
}
