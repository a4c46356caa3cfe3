using Melsano.Signer.Api;
using System;
using System.Collections.Generic;

namespace Melsano.Signer.Site.Configuration;

public class AppGeneralConfig
{
    /// <summary>
    /// Code that still reads this property gets an obsolete warning at compile time. The public
    /// setter still lets configuration bind a value, so existing settings keep loading. The same
    /// applies to the other obsolete members below, each of which names its replacement.
    /// </summary>
    [Obsolete("Use AccessControlConfig.IsOpen instead")]
    public bool PersonalAccountsEnabled { get; set; }

    /// <summary>
    /// Indicates if the document types feature is enabled.
    /// </summary>
    [Obsolete("Use DocumentTypesConfig.Enabled instead")]
    public bool EnableDocumentTypes { get; set; } = false;

    /// <summary>
    /// Indicates if the electronic signature feature is enabled.
    /// </summary>
    [Obsolete("Use ElectronicSignatureConfig.Enabled instead")]
    public bool EnableElectronicSignature { get; set; } = false;

    /// <summary>
    /// Text that will be watermarked to the original file when downloading it.
    /// </summary>
    public string OriginalFileWatermarkText { get; set; }

    /// <summary>
    /// Text that will be watermarked to the document file when downloading it if it's deleted.
    /// </summary>
    [Obsolete("Use DocumentDownloadConfig.CanceledWatermarkText instead")]
    public string CanceledDocumentWatermarkText { get; set; }

    /// <summary>
    /// Text that will be watermarked to the document file when downloading it if it's expired.
    /// </summary>
    [Obsolete("Use DocumentDownloadConfig.ExpiredWatermarkText instead")]
    public string ExpiredDocumentWatermarkText { get; set; }

    /// <summary>
    /// Determine if rising events on added versions will notify all participants or only document creator.
    /// true: will notify all participants
    /// false: will notify document creator only
    /// </summary>
    public bool NotifyParticipantsOnAddedVersion { get; set; }

    /// <summary>
    /// Determine if rising events on added attachments will notify all participants or only document creator.
    /// true: will notify all participants
    /// false: will notify document creator only
    /// </summary>
    public bool NotifyParticipantsOnAttachmentUpdates { get; set; }

    /// <summary>
    /// Determine if rising events on document information updates will notify all participants or only document creator.
    /// true: will notify all participants
    /// false: will notify document creator only
    /// </summary>
    public bool NotifyParticipantsOnDocumentInformationUpdates { get; set; }

    /// <summary>
    /// Indicates if the document authentication feature in the document page is enabled.
    /// </summary>
    public bool EnableDocumentAuthentication { get; set; }

    /// <summary>
    /// Indicates if the Billing feature is enabled.
    /// </summary>
    [Obsolete("Use BillingConfig.Enabled instead")]
    public bool EnableBilling { get; set; }

    /// <summary>
    /// Indicates if the Billing Template Configuration (CNPJ/CPF) is enabled.
    /// </summary>
    [Obsolete("Use BillingConfig.EnableInformationCheck instead")]
    public bool EnableBillingInformationCheck { get; set; }

    /// <summary>
    /// Indicates if static home page should be used in Error pages.
    /// </summary>
    public bool UseCustomStaticHomePage { get; set; }

    /// <summary>
    /// Indicates if the download of the signature marks is enabled.
    /// </summary>
    [Obsolete("Use DocumentDownloadConfig.EnableSignatureMarksDownload instead")]
    public bool EnableSignatureMarksDownload { get; set; }

    /// <summary>
    /// Specifies if the actions of documents should be ordered by default.
    /// </summary>
    public bool AreActionsOrderedByDefault { get; set; }

    /// <summary>
    /// The Url of the user manual.
    /// </summary>
    public string UserManualUrl { get; set; }

    /// <summary>
    /// Specifies if the certificates should be filtered by certificate KeyUsage <br />
    /// true: it will filter by the flow action signature settings (e.g.only single signers), <br />
    /// false: it will not filter.
    /// </summary>
    public bool FilterCertificatesByKeyUsage { get; set; }

    /// <summary>
    /// Specify whether the default filter in the Documents list should filter to show only documents pending for the current user
    /// </summary>
    public bool FilterDocumentsByPendingForMe { get; set; }

    /// <summary>
    /// Type of identifier that should be used
    /// </summary>
    [Obsolete("Use IdentifierScopeConfig.DefaultIdentifierType instead")]
    public IdentifierTypes IdentifierType { get; set; }

    /// <summary>
    /// Hides the Melsano footer
    /// </summary>
    public bool HidePoweredBy { get; set; }

    /// <summary>
    /// Controls whether documents with unknown certification are shown
    /// </summary>
    public bool AllowRevocationStatusUnknown { get; set; }

    /// <summary>
    /// Controls whether documents with signatures that are not in the allowed list of algorithms
    /// </summary>
    public bool AllowAlgorithmNotAllowed { get; set; }

    /// <summary>
    /// Indicates if the document validation is allowed to delete documents
    /// </summary>
    public bool EnableDeletedDocumentValidation { get; set; }

    /// <summary>
    /// The mode that should be used to search by an identifier for country update.
    /// </summary>
    [Obsolete("Use IdentifierScopeConfig.IdentifierModes instead")]
    public CountryIdentifierModes CountryIdentifierMode { get; set; }

    /// <summary>
    /// Indicates if the update identifier should search only with the identifier.
    /// It works only for country, the value and hash must be informed and the show only matched identifiers configurations are true
    /// </summary>
    public bool SearchByIdentifierOnlyForUniqueIdentifierMode { get; set; }

    /// <summary>
    /// Indicates the document file types allowed to be uploaded.
    /// </summary>
    public string DocumentAcceptedMimeTypes { get; set; }

    /// <summary>
    /// Indicates the attachment file types allowed to be uploaded.
    /// </summary>
    public string AttachmentAcceptedMimeTypes { get; set; }

    /// <summary>
    /// Indicates if the "View Documents" button in the "Multiple documents" notification email is hidden.
    /// </summary>
    public bool HideMultipleDocumentNotificationViewDocumentsButton { get; set; }

    /// <summary>
    /// Indicates if the "View Documents" button in the "Multiple concluded documents" notification email is hidden.
    /// </summary>
    public bool HideMultipleConcludedDocumentNotificationViewDocumentsButton { get; set; }

    /// <summary>
    /// Indicates if email templates are customizable using the email template settings.
    /// </summary>
    public bool EnableEmailTemplateCustomization { get; set; }

    /// <summary>
    /// Hides public area links ("Consultar um documento", "Verificar uma assinatura" and "Consultar pela
    /// chave de acesso") that appear above copyright links.
    /// </summary>
    public bool HidePublicAreaMenuLinks { get; set; }

    /// <summary>
    /// Masks the user identifiers (CPF, CNPJ, etc.) in documents and signatures.
    /// </summary>
    public bool MaskUserIdentifier { get; set; }

    /// <summary>
    /// Masks the user email addresses in documents and signatures.
    /// </summary>
    public bool MaskUserEmailAddress { get; set; }

    /// <summary>
    /// Indicates if notification e-mails should be replied to the document creator.
    /// </summary>
    public bool ReplyToDocumentCreator { get; set; }

    /// <summary>
    /// Indicates if the pending actions emails include the original file as an attachment.
    /// </summary>
    public bool SendOriginalFileWithPendingActionEmail { get; set; }

    /// <summary>
    /// Indicates if the pending actions emails include the public attachment files as an attachment.
    /// </summary>
    public bool SendPublicAttachmentFilesWithPendingActionEmail { get; set; }

    /// <summary>
    /// Indicates if the concluded emails include the public attachment files as an attachment.
    /// </summary>
    public bool SendPublicAttachmentFilesWithDocumentConcludedEmail { get; set; }

    /// <summary>
    /// A configured root folder: only holders of the root-folder role list its direct children (null: none).
    /// </summary>
    public Guid? RootFolderId { get; set; }

    /// <summary>
    /// Email address that receives the request for access.
    /// </summary>
    public string AccessRequestEmailAddress { get; set; }

    /// <summary>
    /// If true, applies the Brazilian ICP signature policies when signing PDFs.
    /// </summary>
    public bool UseBrazilianPdfSigningPolicies { get; set; }

    /// <summary>
    /// If true, disables the default value for SwaggerEnabledOverride in TelreTo configuration, which enables the HTTP request button in API documentation.
    /// </summary>
    public bool DisableSwaggerUIOverride { get; set; }

    /// <summary>
    /// If true, sets action title checkbox to checked by default
    /// </summary>
    public bool FlowActionTitleDisplayedByDefault { get; set; }

    /// <summary>
    /// If true, notification from melsano sign emails will have organization name as sender name
    /// </summary>
    public bool UseOrganizationNameAsNotificationsSenderName { get; set; }

    /// <summary>
    /// Interval in minutes for sending the welcome message to participants. A negative value disables it.
    /// </summary>
    public int ParticipantWelcomeMessageIntervalInMinutes { get; set; }

    /// <summary>
    /// Indicates if the welcome message for organization users is disabled.
    /// </summary>
    public bool OrganizationUserWelcomeMessageDisabled { get; set; }

    /// <summary>
    /// If it's true, allows instance to have organizations.
    /// </summary>
    public bool AllowCreateOrganizationsByDefault { get; set; } = true;

    /// <summary>
    /// If it's true, allows users to create documents.
    /// </summary>
    public bool AllowCreateDocumentsByDefault { get; set; } = true;

    /// <summary>
    /// If it's true, notifies when a document is concluded.
    /// </summary>
    public bool NotifyConclusion { get; set; } = true;

    /// <summary>
    /// How long people will have to answer to the document action link, in minutes.
    /// </summary>
    public int FlowActionTicketValidityMinutes { get; set; } = 1440;

    /// <summary>
    /// If it's true, allows users to set email address in signers actions. 
    /// </summary>
    public bool AllowSetFlowActionEmail { get; set; } = true;

    /// <summary>
    /// If it's true, allows users to set phone number in signers actions. 
    /// </summary>
    public bool AllowSetFlowActionPhoneNumber { get; set; } = true;

    public string MenuIframeUrl { get; set; }

    /// <summary>
    /// If it's true, non managers won't be able to see the participants list and order of actions in document details page.
    /// </summary>
    public bool HideParticipantsListAndOrderOfActionsForNonManagers { get; set; }

    /// <summary>
    /// Indicates if the pending flow actions API is disabled.
    /// </summary>
    public bool DisablePendingFlowActionsApi { get; set; }

    /// <summary>
    /// Expiration time of documents.
    /// </summary>
    public TimeSpan? DocumentExpirationTime { get; set; }

    /// <summary>
    /// Short name of the site.
    /// </summary>
    public string ShortSiteName { get; set; }

    /// <summary>
    /// Indicates if automatic time zones are disabled.
    /// </summary>
    public bool DisableAutomaticTimeZones { get; set; }

    /// <summary>
    /// Indicates if editing the flow of concluded documents is disabled.
    /// </summary>
    public bool DisableConcludedFlowEdit { get; set; }

    /// <summary>
    /// Indicates if renaming organizations is disabled for users who are not instance administrators.
    /// </summary>
    public bool DisableOrganizationRenameByNonInstanceAdmin { get; set; }

    /// <summary>
    /// Indicates if signatures are validated when generating the manifest.
    /// </summary>
    public bool EnableSignatureValidationWhenGeneratingManifest { get; set; }

    /// <summary>
    /// Indicates if user information may be updated by the subscription.
    /// </summary>
    public bool AllowUserInfoUpdateBySubscription { get; set; }

    /// <summary>
    /// Indicates if basic and operator users may manage contacts.
    /// </summary>
    public bool AllowBasicAndOperatorUsersToManageContacts { get; set; }

    /// <summary>
    /// Indicates if a folder must be selected when creating documents.
    /// </summary>
    public bool RequireFolderSelectionWhenCreatingDocuments { get; set; }

    /// <summary>
    /// Indicates if translation files are customizable.
    /// </summary>
    public bool EnableCustomizableTranslationFiles { get; set; }

    /// <summary>
    /// Indicates if localization resource files are customizable.
    /// </summary>
    public bool EnableCustomizableLocalizationResourceFiles { get; set; }

    /// <summary>
    /// Indicates if a refused flow action may leave the document not refused.
    /// </summary>
    public bool AllowFlowActionRefusalToNotRefuseDocument { get; set; }

    /// <summary>
    /// Indicates if the subject name is hidden in XAdES signatures.
    /// </summary>
    public bool HideSubjectNameInXadesSignatures { get; set; }

    /// <summary>
    /// Database command timeout.
    /// </summary>
    public int? DatabaseCommandTimeout { get; set; }

    /// <summary>
    /// Indicates if the download option is hidden for pending documents.
    /// </summary>
    public bool HideDownloadOptionForPendingDocuments { get; set; }

    /// <summary>
    /// Indicates if the initial step for actions in the public area is enabled.
    /// </summary>
    public bool EnableInitialStepForActionInPublicArea { get; set; }

    public string FromAppDiscriminator { get; set; }

    /// <summary>
    /// Thumbprint of the certificate that encrypts the data protection keys; takes precedence over EncryptionKey.
    /// </summary>
    public string EncryptionCertThumb { get; set; }

    /// <summary>
    /// Key (hex or base64) that encrypts the data protection keys when no certificate thumbprint is set.
    /// </summary>
    public string EncryptionKey { get; set; }

    /// <summary>
    /// The Url of the privacy policy.
    /// </summary>
    public string PrivacyPolicyUrl { get; set; }

    /// <summary>
    /// Indicates if LTV is disabled.
    /// </summary>
    public bool DisableLTV { get; set; }

    /// <summary>
    /// Indicates if refusing signatures is disabled.
    /// </summary>
    public bool DisableRefuseSignature { get; set; }

    /// <summary>
    /// Indicates if participants are not notified when a document is deleted.
    /// </summary>
    public bool DisableNotifyParticipantsOnDocumentDeleted { get; set; }

    /// <summary>
    /// Indicates if the public batch signature is enabled.
    /// </summary>
    public bool PublicBatchSignatureEnabled { get; set; }

    /// <summary>
    /// Indicates if a QR code is included in email notifications.
    /// </summary>
    public bool IncludeQrCodeInEmailNotifications { get; set; }

    public bool UseMonotonicDashboard { get; set; }

    /// <summary>
    /// Indicates if the Web PKI QR code signature is disabled.
    /// </summary>
    public bool DisableWebPkiQrCodeSignature { get; set; }

    /// <summary>
    /// The certificate types offered as options.
    /// </summary>
    public List<CertificateTypes> CertificateTypeOptions { get; set; }

    /// <summary>
    /// Maximum number of organizations list retrieved in filter
    /// </summary>
    public int MaxItemsRetrievedInOrganizationFilter { get; set; } = 10;

    /// <summary>
    /// Maximum number of folders list retrieved in filter
    /// </summary>
    public int MaxItemsRetrievedInFolderFilter { get; set; } = 20;

    /// <summary>
    /// Maximum number of templates list retrieved in filter
    /// </summary>
    public int MaxItemsRetrievedInTemplateFilter { get; set; } = 20;

    /// <summary>
    /// Maximum number of billing plans list retrieved in filter
    /// </summary>
    public int MaxItemsRetrievedInBillingPlanFilter { get; set; } = 10;

    /// <summary>
    /// Maximum number of submitter users list retrieved in filter
    /// </summary>
    public int MaxItemsRetrievedInSubmitterFilter { get; set; } = 10;

    /// <summary>
    /// Whether or not to enable Submitted By filter
    /// </summary>
    public bool EnableSubmittedByFilter { get; set; } = true;

    /// <summary>
    /// Gets or sets the maximum number of signers allowed per document.
    /// The default value is 30.
    /// </summary>
    public int MaxSignersPerDocument { get; set; } = 30;

    /// <summary>
    /// Indicates if the autocomplete feature for users names restrict search
    /// only to users with same organization.
    /// </summary>
    public bool RestrictedUserAutocomplete { get; set; } = true;

    /// <summary>
    /// Indicates if the signature positioning is enabled.
    /// </summary>
    public bool EnableSignaturePositioning { get; set; } = true;

    /// <summary>
    /// Indicates if the download of the signing tags is enabled.
    /// </summary>
    [Obsolete("Use DocumentDownloadConfig.EnableSigningTagsDownload instead")]
    public bool EnableSigningTagsDownload { get; set; } = true;

    /// <summary>
    /// Indicates if the download of the browser friendly version is enabled.
    /// </summary>
    [Obsolete("Use DocumentDownloadConfig.EnablePrinterFriendlyDownload instead")]
    public bool EnablePrinterFriendlyDownload { get; set; } = true;

    /// <summary>
    /// Email Attachment Size Limit.
    /// </summary>
    public int EmailAttachmentSizeLimit { get; set; } = 10 * 1024 * 1024;

    /// <summary>
    /// Set Password Email Expiration.
    /// </summary>
    public int SetPasswordEmailExpiration { get; set; } = 1440;

    /// <summary>
    /// Indicates if the certificates should be filtered by signer identifier. In this case it will not
    /// allow the user to recover the identifier after a select.
    /// </summary>
    public bool FilterCertificatesByIdentifier { get; set; } = true;

    /// <summary>
    /// Indicates if the certificates should be filtered by signer email if it doesn't have identifier.
    /// In this case it will not allow the user to recover the identifier after a select.
    /// </summary>
    public bool FilterCertificatesByEmailIfNoIdentifier { get; set; } = true;

    /// <summary>
    /// Maximum number of items grouped in a batch notification.
    /// </summary>
    public int MaximumItemsInBatchNotifications { get; set; } = 10;

    /// <summary>
    /// The delay in seconds to wait before sending ungrouped notifications (one notification per document)
    /// when batching is enabled. Allows new batchable events (e.g. documents becoming
    /// fully concluded) for the same user/occurredAt to arrive and trigger a batch.
    /// Set to 0 to disable delayed processing (process immediately).
    /// </summary>
    public int UngroupedNotificationsDelayInSeconds { get; set; } = 180;

    /// <summary>
    /// The delay in seconds to wait before sending the document concluded webhook.
    /// When a document concludes, a Hangfire job is enqueued with this delay to give
    /// the final seal and attachment generation time to complete before the webhook fires.
    /// </summary>
    public int DocumentConcludedWebhookDelayInSeconds { get; set; } = 60;

    /// <summary>
    /// Indicates if the PDFs should be normalized by Ghostscript before any operations.
    /// </summary>
    public bool NormalizePdfs { get; set; } = true;

    /// <summary>
    /// Indicates if all JavaScript should be removed from PDF files.
    /// </summary>
    public bool RemoveJsFromPdfs { get; set; } = true;

    /// <summary>
    /// Maximum upload file size in bytes.
    /// </summary>
    public long MaxUploadSizeInBytes { get; set; } = 104857600 /* 100MB */ + 2097152 /* 2MB */;

    /// <summary>
    /// If users should only be updated after signature (updating code).
    /// </summary>
    public bool UpdatedUserWithoutIdentifierAfterSignature { get; set; } = true;

    /// <summary>
    /// Indicates if the download of the document manifest is enabled.
    /// </summary>
    public bool EnableSignaturesManifestDownloadInDocumentValidation { get; set; }

    /// <summary>
    /// Default currency.
    /// </summary>
    public string DefaultCurrency { get; set; } = "R$";

    /// <summary>
    /// Number of signatures allowed per OCSP request for rounds validation
    /// </summary>
    public int MaxNumberSignaturesToValidateAtOnce { get; set; } = 40;

    /// <summary>
    /// Number of signatures per rounds validation
    /// </summary>
    public int NumberSignaturesPerValidationRound { get; set; } = 10;

    /// <summary>
    /// Total signatures that could runs rounds to validate OCSP request.
    /// </summary>
    public int MaxTotalOfSignaturesForRoundsValidation { get; set; } = 40;

    /// <summary>
    /// Total of time in seconds that could runs rounds to validate OCSP request.
    /// </summary>
    public int MaxEllapsedSecondsForRoundsValidation { get; set; } = 30;

    /// <summary>
    /// The type of attachment that should be added when the document is concluded.
    /// </summary>
    public DocumentDownloadTypes DocumentConcludedNotificationAttachmentType { get; set; } = DocumentDownloadTypes.Signed;

    /// <summary>
    /// Maximum folders items updated by FolderUserAccessController timeout.
    /// </summary>
    public int MaximumDocumentsRetrievedInFolderAccessUpdate { get; set; } = 500;

    /// <summary>
    /// Maximum documents items updated by SubscriptionUserAccessController timeout.
    /// </summary>
    public int MaximumDocumentsRetrievedInSubscriptionAccessUpdate { get; set; } = 500;

    /// <summary>
    /// Maximum folders items updated by SubscriptionUserAccessController timeout.
    /// </summary>
    public int MaximumFoldersRetrievedInSubscriptionAccessUpdate { get; set; } = 500;

    /// <summary>
    /// Indicates if the root folder is necessary to be accessible by the user to import documents in a subscription.
    /// If it is false, the user needs to access only the destination folder.
    /// </summary>
    public bool EnforceRootPermissionToImportDocuments { get; set; } = true;


    /// <summary>
    /// Automatically retry timeout during subscription user access changed update.
    /// </summary>
    public int UpdateSubscriptionAccessTimeoutDelayInSeconds { get; set; } = 60;

    /// <summary>
    /// The number of notifications deleted by job run
    /// </summary>
    public int NumberOfNotificationsToCleanupByJobRun { get; set; } = 50;

    /// <summary>
    /// Maximum number of active webhooks per organization.
    /// </summary>
    public int MaxWebhooksPerOrganization { get; set; } = 5;

    /// <summary>
    /// Number of days to retain webhook delivery records before cleanup.
    /// </summary>
    public int WebhookDeliveryRetentionDays { get; set; } = 3;

    /// <summary>
    /// Timeout in seconds for webhook HTTP delivery attempts.
    /// </summary>
    public int WebhookTimeoutSeconds { get; set; } = 15;

    /// <summary>
    /// Time in minutes that the marks preview session is valid.
    /// </summary>
    public int MarksSessionExpirationInMinutes { get; set; } = 60;

    /// <summary>
    /// A comma separated list of forbidden cameras for the marks page.
    /// </summary>
    public string VirtualCameraBlacklist { get; set; } = "ManyCam,Virtual,OBS,Iriun";

    /// <summary>
    /// Indicates if the document pause feature is enabled.
    /// </summary>
    public bool EnableDocumentPause { get; set; } = true;

    /// <summary>
    /// Indicates if the public area document validation is enabled.
    /// If false, the public validation page will only allow user to insert the access code.
    /// </summary>
    public bool EnableDocumentValidationInThePublicArea { get; set; } = true;

    /// <summary>
    /// Indicates if the public upload document is enabled.
    /// </summary>
    public bool PublicUploadEnabled { get; set; } = true;

    /// <summary>
    /// Number of identifiers to synchronize in a single batch. Default is 500
    /// </summary>
    public int SynchronizeIdentifiersBatchSize { get; set; } = 500;

    /// <summary>
    /// Number of days failed Hangfire jobs are retained before cleanup.
    /// Zero or negative values disable the cutoff.
    /// </summary>
    public int FailedJobsRetentionDays { get; set; } = AppGeneralConfigExtensions.DefaultFailedJobsRetentionDays;

    /// <summary>
    /// Maximum number of persisted Hangfire jobs removed by one cleanup run.
    /// </summary>
    public int MaxFailedJobsToCleanupByJobRun { get; set; } = 100000;

    /// <summary>
    /// Command timeout in seconds for Hangfire job batch removal and Enqueued-row enumeration.
    /// </summary>
    public int CleanupFailedHangfireJobsCommandTimeoutSeconds { get; set; } = 300;

    /// <summary>
    /// Number of rows processed in each DocumentUser denormalization batch.
    /// </summary>
    public int DocumentUserDenormalizationBatchSize { get; set; } = 10000;

    /// <summary>
    /// Command timeout in seconds for each DocumentUser denormalization backfill operation.
    /// </summary>
    public int DocumentUserDenormalizationBackfillCommandTimeoutSeconds { get; set; } = 300;

    /// <summary>
    /// Command timeout in seconds for the DocumentUser denormalization index commands.
    /// </summary>
    public int DocumentUserDenormalizationIndexCommandTimeoutSeconds { get; set; } = 7200;

    /// <summary>
    /// Number of seconds the DocumentUser denormalization state is cached.
    /// </summary>
    public int DocumentUserDenormalizationStateCacheSeconds { get; set; } = 60;

    /// <summary>
    /// Command timeout in seconds for the reporting database.
    /// </summary>
    public int ReportDatabaseCommandTimeoutSeconds { get; set; } = 600;

    /// <summary>
    /// Command timeout in seconds for the DocumentsReport index command.
    /// </summary>
    public int DocumentsReportIndexCommandTimeoutSeconds { get; set; } = 7200;

    /// <summary>
    /// Command timeout in seconds for the NotificationFailures index command.
    /// </summary>
    public int NotificationFailuresIndexCommandTimeoutSeconds { get; set; } = 7200;
}
