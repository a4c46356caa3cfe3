namespace Melsano.Signer.Api
{
    /// <summary>
	/// The enumeration of localizers defined in an external signer configuration file.
    /// </summary>
    public enum CustomLocalizers
    {
        /// <summary>
        /// The name of the localizer to override the default objects that implement the <see cref="Melsano.RDBMS.API.Abstractions.IMailFormatter"/> interface.
        /// </summary>
        MailFormatter,
        /// <summary>
        /// The name of the localizer to override the default objects that implement the <see cref="Melsano.RDBMS.API.Abstractions.INotificationRepository"/> interface.
        /// </summary>
        NotificationRepository,
        /// <summary>
        /// The name of the localizer to override the default objects that implement the <see cref="Melsano.RDBMS.API.Abstractions.INotificationService"/> interface.
        /// </summary>
        NotificationService,
        // Members the site uses that this version lacked (appended).
        AcceptInvite,
        AdministrationArea,
        BatchTextApprove,
        BatchTextDelete,
        BatchTextMove,
        BatchTextRefuse,
        BatchTextSign,
        ContactMessage,
        Core,
        EmailSubjects,
        Emails,
        FailedInvoiceCharge,
        FailedInvoiceChargeOrganizationText,
        FailedInvoiceChargePersonalText,
        General,
        GrantAccess,
        Greetings,
        GreetingsUser,
        InstanceSignatureCertificateExpiredText,
        InstanceSignatureCertificateExpiringText,
        InstanceSignatureCertificateUnknownAgent,
        InstanceSignatureCertificateUnusableText,
        Instructions,
        Message,
        NewTermsOfUseText,
        Notifications,
        PendingDocumentsText,
        PendingSignatureTextSMS,
        ReceiptIssuedOrganizationText,
        ReceiptIssuedPersonalText,
        ReceiptIssuedSubject,
        ReminderInvoice,
        ReminderInvoiceOrganizationText,
        ReminderInvoicePersonalText,
        RequestAccessUserInfo,
        Subject,
        SuccessInvoiceCharge,
        SuccessInvoiceChargeOrganizationText,
        SuccessInvoiceChargePersonalText,
        TermsOfUseUpdatedAdminText,
        Unsubscribe,
        Validation,
        ViewDocuments,
        ViewInstanceSignatureCertificate,
        ViewInvoice,
        ViewTermsOfUse,
        ViewWebhooks,
        WebhookSuspendedSubject,
        WebhookSuspendedText,
        WebhookSuspendedTextOneFailure
    }
}
