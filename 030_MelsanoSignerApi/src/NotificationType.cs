using Melsano.DataAnnotations;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
namespace Melsano.Signer.Api;

/// <summary>
/// Every member has an explicit number from 0 to 35 with no gaps. Moving a member in the list never
/// changes its value. A new member should take 36, and no existing number should be reused or
/// changed. Unlike the flow and certificate enums here, this one has no string converter attached.
/// Newtonsoft.Json therefore writes it as a number unless the serializer settings add a converter,
/// so the number is what clients read. Some events have separate single and batch members, such as
/// DocumentConcluded (3) and MultipleDocumentsConcluded (18), or DocumentDeleted (5) and
/// MultipleDocumentsDeleted (27).
/// </summary>
public enum NotificationType {
    /// <summary>Notification when it is required by a participant in the document</summary>
    PendingSignature = 0,
    /// <summary>Notification when it is requested or required by a participant in a flow approval</summary>
    PendingApproval = 1,
    /// <summary>Notification when a participant of the document has executed an action</summary>
    FlowActionCompleted = 2,
    /// <summary>Notification when the document is concluded</summary>
    DocumentConcluded = 3,
    /// <summary>Notification when a observer is added in the document's flow</summary>
    ObserverAdded = 4,
    /// <summary>Notification when the document is deleted</summary>
    DocumentDeleted = 5,
    /// <summary>Notification when send e-mail asking for (re)generating electronic signature authentication code</summary>
    ElectronicSignatureAuthenticationCode = 6,
    /// <summary>Notification when new terms of use versions change</summary>
    NewTermsOfUseVersion = 7,
    /// <summary>Notification when a flow is edited by the document's owner</summary>
    FlowEdited = 8,
    /// <summary>Notification after each payment cycle</summary>
    InvoiceClosed = 9,
    /// <summary>Notification when requested or required by a participant in a flow action</summary>
    MultiplePendingActions = 10,
    /// <summary>Notification when a batch signature or approval actions is made</summary>
    BatchActionCompleted = 11,
    /// <summary>Notification when a document is refused</summary>
    DocumentRefused = 12,
    /// <summary>Notification when a new version was added to the document</summary>
    DocumentVersionAdded = 13,
    /// <summary>Notification when a document fail to be charged</summary>
    FailedInvoiceCharge = 14,
    /// <summary>Notification when a document is succesfully charged</summary>
    SuccessInvoiceCharge = 15,
    /// <summary>Notification when the payment button is clicked in the notification center</summary>
    ReminderInvoice = 16,
    /// <summary>This notification is sent by the Signer UI and not by backoffice, because you need the act of signing to have the UI opened</summary>
    FastSignatureCompleted = 17,
    /// <summary>Notification when several documents are concluded</summary>
    MultipleDocumentsConcluded = 18,
    /// <summary>Notification when a document is canceled</summary>
    DocumentCanceled = 19,
    /// <summary>Notification when a document has expired</summary>
    DocumentExpired = 20,
    /// <summary>Notification for request access in the document</summary>
    AccessRequest = 21,
    /// <summary>Notification when an invoice is created</summary>
    InvoiceCreated = 22,
    /// <summary>Notification when a document is edited with new attachments</summary>
    DocumentAttachmentsAdded = 23,
    /// <summary>Notification when a document is edited removing an attachment</summary>
    DocumentAttachmentDeleted = 24,
    /// <summary>Notification of a generated report (PDF, XLS, etc...)</summary>
    ReportAvailable = 25,
    /// <summary>Notification of a failed report generation.</summary>
    ReportError = 26,
    /// <summary>Notification when several documents are deleted</summary>
    MultipleDocumentsDeleted = 27,
    /// <summary>This notification is sent to all administrators of all organizations if the TermsOfUseManualApproval is true</summary>
    TermsOfUseUpdatedAdminNotification = 28,
    /// <summary>Notification that a fiscal receipt was issued</summary>
    ReceiptIssued = 29,
    /// <summary>Notification when a document is paused</summary>
    DocumentPaused = 30,
    /// <summary>Notification when a document is resumed</summary>
    DocumentResumed = 31,
    /// <summary>Notification when the configured instance signature certificate is about to expire, has expired, is missing or otherwise needs administrator attention</summary>
    InstanceSignatureCertificateExpiring = 32,
    /// <summary>Notification that tells that the instance signature certificate has been uploaded or reactivated</summary>
    InstanceSignatureCertificateChanged = 33,
    /// <summary>Notification for when a webhook is suspended.</summary>
    WebhookSuspended = 34,
    /// <summary>Notification for when a webhook is skipped due to an invalid client signature.</summary>
    WebhookUnavailable = 35,
    // Members the site uses that this version lacked (appended).
    AddedObserver,
    AdminInvoiceChargedFailure,
    AdminInvoiceChargedSuccess,
    AdminInvoiceInfo,
    AdminInvoicePending,
    AdminInvoiceReminder,
    AdminReceiptInfo,
    AuthenticationCodeOnElectronicSignature,
    DocumentCancelled,
    DocumentCompleted,
    DocumentCreated,
    DocumentFlowEdited,
    DocumentPending,
    DocumentRejected,
    DocumentRejected_Observers,
    GatheringSignatureConfirmation,
    InstanceSignatureCertificateExpiration,
    Invoice,
    InvoiceError,
    LogBatchNotification,
    NotifyDelete,
    NotifyDeleteGroup,
    NotifyTermination,
    NotifyTerminationGroup,
    NotifyUpdateTermsOfUse,
    ObserverOrParticipantCode,
    PendingAction,
    RefusedDocument,
    RequestAccess,
    TermsOfUseUpdated,
    // Another name of ObserverOrParticipantCode (the authentication code notification is created under it; the notify job sends Token's "code|template" as an SMS token).
    Token = ObserverOrParticipantCode,
    // Members the site uses that this version lacked (appended).
    ForwardedDocument = 67
}
