using System;
using System.Linq;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Billing;

namespace Melsano.Signer.Site.Configuration {
    /// <summary>
    /// Settings bound from configuration. Every property has a default, so an absent key keeps the
    /// value shown here. Members marked Obsolete are kept alongside the newer settings named in
    /// their messages.
    /// </summary>
    public class AppGeneralConfig {

        /// <summary>
        /// Indicates if the Signer account in shared between the application and its site
        /// </summary>
        [Obsolete("Use AccessControlConfig.IsOpen instead")]
        public bool PersonalAccountsEnabled { get; set; }

        [Obsolete("Use DocumentTypesConfig.Enabled instead")]
        public bool EnableDocumentTypes { get; set; }

        [Obsolete("Use ElectronicSignatureConfig.Enabled instead")]
        public bool EnableElectronicSignature { get; set; }

        /// <summary>
        /// Null leaves the original file without watermark text.
        /// </summary>
        public String OriginalFileWatermarkText { get; set; } = null;

        [Obsolete("Use DocumentDownloadConfig.CanceledWatermarkText instead")]
        public string CanceledDocumentWatermarkText { get; set; }

        [Obsolete("Use DocumentDownloadConfig.ExpiredWatermarkText instead")]
        public string ExpiredDocumentWatermarkText { get; set; }

        /// <summary>
        /// The three NotifyParticipantsOn switches default to off, so participants get no mail for
        /// new versions, attachment changes or information edits unless enabled.
        /// </summary>
        public bool NotifyParticipantsOnAddedVersion { get; set; } = false;

        public bool NotifyParticipantsOnAttachmentUpdates { get; set; } = false;

        public bool NotifyParticipantsOnDocumentInformationUpdates { get; set; } = false;

        public bool EnableDocumentAuthentication { get; set; } = false;

        [Obsolete("Use BillingConfig.Enabled instead")]
        public bool EnableBilling { get; set; } = false;

        [Obsolete("Use BillingConfig.EnableInformationCheck instead")]
        public bool EnableBillingInformationCheck { get; set; } = false;

        public bool UseCustomStaticHomePage { get; set; } = false;

        [Obsolete("Use DocumentDownloadConfig.EnableSignatureMarksDownload instead")]
        public bool EnableSignatureMarksDownload { get; set; } = false;

        [Obsolete("Use DocumentDownloadConfig.EnableSigningTagsDownload instead")]
        public bool EnableSigningTagsDownload { get; set; } = true;


        [Obsolete("Use DocumentDownloadConfig.EnablePrinterFriendlyDownload instead")]
        public bool EnablePrinterFriendlyDownload { get; set; } = true;

        public string UserManualUrl { get; set; } = null;


        /// <summary>
        /// When true, new flow actions start out ordered rather than parallel.
        /// </summary>
        public bool AreActionsOrderedByDefault { get; set; } = false;


        /// <summary>
        /// Default currency for budget display
        /// </summary>
        public string DefaultCurrency { get; set; } = "R$";

        /// <summary>
        /// Indicates if it is possible create Documents by default.
        /// It still needs to be enabled for each user.
        /// </summary>
        public bool AllowCreateDocumentsByDefault { get; set; } = true;

        /// <summary>
        /// Default for new users; like document creation, it can still be set per user.
        /// </summary>
        public bool AllowCreateOrganizationsByDefault { get; set; } = true;

        public bool FilterCertificatesByKeyUsage { get; set; } = false;

        public bool FilterDocumentsByPendingForMe { get; set; } = false;

        [Obsolete("Use IdentifierScopeConfig.DefaultIdentifierType instead")]
        public IdentifierTypes IdentifierType { get; set; }

        public bool HidePoweredBy { get; set; } = false;

        public bool AllowRevocationStatusUnknown { get; set; } = false;

        public bool AllowAlgorithmNotAllowed { get; set; } = false;

        public bool EnableDeletedDocumentValidation { get; set; } = false;


        [Obsolete("Use IdentifierScopeConfig.IdentifierModes instead")]
        public CountryIdentifierModes CountryIdentifierMode { get; set; }

        public bool SearchByIdentifierOnlyForUniqueIdentifierMode { get; set; } = false;

        /// <summary>
        /// Comma separated list read by DocumentAcceptedTypes; null or empty means any type is
        /// accepted.
        /// </summary>
        public string DocumentAcceptedMimeTypes { get; set; } = null;

        ///<summary>
        ///Indicates if a user can create signature requests directly in the document page. Ungrouped,
        ///Batch and Bundle item requests cannot be created.
        ///</summary>
        public bool AllowSetFlowActionEmail { get; set; } = true;

        /// <summary>
        /// Indicates if a user can create signature requests directly in the document page.
        /// Grouped requests cannot be created.
        /// Requires SMS provider to run.
        /// </summary>
        public bool AllowSetFlowActionPhoneNumber { get; set; } = true;

        /// <summary>
        /// Hides 'Visualize Documents' button from the multiple document notification view
        /// </summary>
        public bool HideMultipleDocumentNotificationViewDocumentsButton { get; set; } = false;

        /// <summary>
        /// Hides 'Visualize Documents' button from the multiple document concluded notification view
        /// </summary>
        public bool HideMultipleConcludedDocumentNotificationViewDocumentsButton { get; set; } = false;

        /// <summary>
        /// Uses custom email templates, defined in the Overrides.Notifications folder, instead of EmailSender's default templates.
        /// </summary>
        public bool EnableEmailTemplateCustomization { get; set; } = false;

        /// <summary>
        /// Hides Public Area menu links(Home, Manage, Validate, Signature)
        /// </summary>
        public bool HidePublicAreaMenuLinks { get; set; } = false;

        /// <summary>
        /// Mask users's identifier in the user interface
        /// </summary>
        public bool MaskUserIdentifier { get; set; } = false;

        /// <summary>
        /// Mask users's email address in the user interface
        /// </summary>
        public bool MaskUserEmailAddress { get; set; } = false;

        /// <summary>
        /// Set Reply-To
        /// </summary>
        public bool ReplyToDocumentCreator { get; set; } = false;

        /// <summary>
        /// Sends the original file attached to the flow action email
        /// Only works with direct email notification, not groups.
        /// Be mindful of the notification configurations that can interfere.
        /// If user has more than one document in his flow action notification grouping, he will get multiple emails, one for each document. 
        /// Visual optimization of PDF files will not feed to the email, only the original file, with its original size.
        /// </summary>
        public bool SendOriginalFileWithPendingActionEmail { get; set; } = false;

        /// <summary>
        /// Send public attachment files with the pending action email
        /// </summary>
        public bool SendPublicAttachmentFilesWithPendingActionEmail { get; set; } = false;

        /// <summary>
        /// Send public attachment files with the concluded flow email
        /// </summary>
        public bool SendPublicAttachmentFilesWithDocumentConcludedEmail { get; set; } = false;

        /// <summary>
        /// No default, so this stays null unless configured.
        /// </summary>
        public string AccessRequestEmailAddress { get; set; }
        /// <summary>
        /// Enables Brazilian government defined policies for PDF Signing and their characteristics like
        /// - Approved Algorithms list
        /// - Usage of KeyUsage byte in certificate
        /// - ToU reference
        /// - Style
        /// - Footnotes
        /// - Representations
        ///
        /// Those policies have precedence over specifically specified policies
        /// </summary>
        public bool UseBrazilianPdfSigningPolicies { get; set; } = false;

        /// <summary>
        /// Keep false to use the site's own Swagger UI page instead of the library default.
        /// </summary>
        public bool DisableSwaggerUIOverride { get; set; } = false;


        public bool FlowActionTitleDisplayedByDefault { get; set; } = false;

        /// <summary>
        /// Makes notifications come from the organization name. Note that the COC still has the last word on this
        /// </summary>
        public bool UseOrganizationNameAsNotificationsSenderName { get; set; } = false;

        /// <summary>
        /// Read by ShouldSendParticipantWelcomeMessage: zero or more sends the message, and only a
        /// negative value turns it off, so the default 0 sends it.
        /// </summary>
        public int ParticipantWelcomeMessageIntervalInMinutes { get; set; } = 0;

        public bool OrganizationUserWelcomeMessageDisabled { get; set; } = false;


        /// <summary>
        /// 1440 minutes is 24 hours.
        /// </summary>
        public int FlowActionTicketValidityMinutes { get; set; } = 1440;

        public string MenuIframeUrl { get; set; }

        /// <summary>
        /// The MaxItemsRetrieved values cap how many entries each filter lookup returns.
        /// </summary>
        public int MaxItemsRetrievedInOrganizationFilter { get; set; } = 10;

        public int MaxItemsRetrievedInFolderFilter { get; set; } = 20;
        public int MaxItemsRetrievedInTemplateFilter { get; set; } = 20;
        public int MaxItemsRetrievedInBillingPlanFilter { get; set; } = 10;
        /// <summary>
        /// Upper bound on signers on a single document.
        /// </summary>
        public int MaxSignersPerDocument { get; set; } = 30;

        /// <summary>
        /// Enables hiding participant list and the order of actions for participants
        /// that are not managers of the folder/document.
        /// </summary>
        public bool HideParticipantsListAndOrderOfActionsForNonManagers { get; set; } = false;

        /// <summary>
        /// Enables restricted autocomplete for participants (the default config of this setting depends
        /// on HideParticipantsListAndOrderOfActionsForNonManagers default config)
        /// </summary>
        public bool RestrictedUserAutocomplete { get; set; } = true;

        /// <summary>
        /// When off, signers cannot choose where the signature mark goes.
        /// </summary>
        public bool EnableSignaturePositioning { get; set; } = true;

        /// <summary>
        /// True removes the pending flow actions API.
        /// </summary>
        public bool DisablePendingFlowActionsApi { get; set; } = false;

        /// <summary>
        /// Adjust maximum allowed email size in bytes.
        /// If value less exists or 0, the email have unlimited size of attachment
        /// </summary>
        public int EmailAttachmentSizeLimit { get; set; } = 1024 * 1024 * 10;

        /// <summary>
        /// Adjust document's expiration time.
        /// Defines the time interval from the create date to the expiration date
        /// </summary>
        public TimeSpan? DocumentExpirationTime { get; set; } = null;

        /// <summary>
        /// Null means no short name is set.
        /// </summary>
        public string ShortSiteName { get; set; } = null;

        /// <summary>
        /// Minutes; 1440 is 24 hours, matching the flow action ticket validity.
        /// </summary>
        public int SetPasswordEmailExpiration { get; set; } = 1440;

        public bool FilterCertificatesByIdentifier { get; set; } = true;


        public bool FilterCertificatesByEmailIfNoIdentifier { get; set; } = true;

        /// <summary>
        /// NotifyConclusion and the delays below tune batching: 180 seconds is 3 minutes, 60
        /// seconds is 1 minute.
        /// </summary>
        public int MaximumItemsInBatchNotifications { get; set; } = 10;
        public bool NotifyConclusion { get; set; } = true;
        public int UngroupedNotificationsDelayInSeconds { get; set; } = 180;
        public int DocumentConcludedWebhookDelayInSeconds { get; set; } = 60;

        /// <summary>
        /// If active, prevents users from changing timezones and resets user’s timezones to the default one when updating the user’s information.
        /// Event batches also will be sent in the default timezone.
        /// </summary>
        public bool DisableAutomaticTimeZones { get; set; } = false;

        /// <summary>
        /// Both PDF steps default to on for uploads.
        /// </summary>
        public bool NormalizePdfs { get; set; } = true;

        public bool RemoveJsFromPdfs { get; set; } = true;


        /// <summary>
        /// 106954752 is 102 * 1024 * 1024 bytes.
        /// </summary>
        public long MaxUploadSizeInBytes { get; set; } = 106954752; // 102 MB

        /// <summary>
        /// When true, a user without an identifier is updated after signing.
        /// </summary>
        public bool UpdatedUserWithoutIdentifierAfterSignature { get; set; } = true;

        public bool DisableConcludedFlowEdit { get; set; } = false;

        public bool DisableOrganizationRenameByNonInstanceAdmin { get; set; } = false;

        /// <summary>
        /// Maximum number of signatures allowed to be validated at once.
        /// Default is 40.
        /// </summary>
        public int MaxNumberSignaturesToValidateAtOnce { get; set; } = 40;


        /// <summary>
        /// Off by default; the round settings below only matter when this is on.
        /// </summary>
        public bool EnableSignatureValidationWhenGeneratingManifest { get; set; } = false;

        /// <summary>
        /// Number of signatures to be validated in each round.
        /// Default is 10.
        /// </summary>
        public int NumberSignaturesPerValidationRound { get; set; } = 10;

        /// <summary>
        /// Maximum total of signatures that can be validated in a single request when generating a manifest.
        /// Default is 40.
        /// </summary>
        public int MaxTotalOfSignaturesForRoundsValidation { get; set; } = 40;

        /// <summary>
        /// Maximum total in seconds allow to wait All signtures to be validated when generating a manifest.
        /// Default is 30 seconds.
        /// </summary>
        public int MaxEllapsedSecondsForRoundsValidation { get; set; } = 30;

        /// <summary>
        /// Allows users to update user information through subscription
        /// For default this configuration is false, only Instance Owners can update user information through subscription
        /// For Organizations with isolated users, the Instance Owners can decide to allow users who are organization users
        /// for interacting with their flow to update user info registered in flow via subscription.
        /// </summary>
        public bool AllowUserInfoUpdateBySubscription { get; set; } = false;


        /// <summary>
        /// Allow basic(non-manager) and operator(non legacy) users of an organization
        /// to be able to manage contacts.
        /// If not set, only managers can manage organization contacts.
        /// </summary>
        public bool AllowBasicAndOperatorUsersToManageContacts { get; set; } = false;

        /// <summary>
        /// Requires selecting a folder when creating documents
        /// </summary>
        public bool RequireFolderSelectionWhenCreatingDocuments { get; set; } = false;

        /// <summary>
        /// Off by default, so validation offers no manifest download.
        /// </summary>
        public bool EnableSignaturesManifestDownloadInDocumentValidation { get; set; } = false;

        /// <summary>
        /// The DocumentConcluded notification is optional with this configuration set to NoAttachment.
        /// The creator of the flow can choose if he wants a copy of the signed document or not based on who they give
        /// announcement permission to in permission config.
        /// </summary>
        public DocumentDownloadTypes DocumentConcludedNotificationAttachmentType { get; set; } = DocumentDownloadTypes.WithSignatureIcp;



        /// <summary>
        /// These three limits cap how many items one access update run loads; 500 each.
        /// </summary>
        public int MaximumDocumentsRetrievedInFolderAccessUpdate { get; set; } = 500;

        public int MaximumDocumentsRetrievedInSubscriptionAccessUpdate { get; set; } = 500;

        /// <summary>
        /// Limits the maximum number of folders considered when looking for subscribed folders in the issued API Key configurations.
        /// </summary>
        public int MaximumFoldersRetrievedInSubscriptionAccessUpdate { get; set; } = 500;

        /// <summary>
        /// True requires root permission to import documents.
        /// </summary>
        public bool EnforceRootPermissionToImportDocuments { get; set; } = true;

        /// <summary>
        /// Seconds before a subscription access update gives up.
        /// </summary>
        public int UpdateSubscriptionAccessTimeoutDelayInSeconds { get; set; } = 60;

        /// <summary>
        /// Cleanup job takes at most 50 notifications per run.
        /// </summary>
        public int NumberOfNotificationsToCleanupByJobRun { get; set; } = 50;

        /// <summary>
        /// At most 5 webhooks per organization.
        /// </summary>
        public int MaxWebhooksPerOrganization { get; set; } = 5;

        public bool EnableCustomizableTranslationFiles { get; set; } = false;

        public bool EnableCustomizableLocalizationResourceFiles { get; set; } = false;

        public bool AllowFlowActionRefusalToNotRefuseDocument { get; set; } = false;

        public bool HideSubjectNameInXadesSignatures { get; set; } = false;

        /// <summary>
        /// Null keeps the data provider's default command timeout.
        /// </summary>
        public int? DatabaseCommandTimeout { get; set; } = null;
        /// <summary>
        /// True hides downloads while the document is still pending.
        /// </summary>
        public bool HideDownloadOptionForPendingDocuments { get; set; } = false;

        public bool EnableInitialStepForActionInPublicArea { get; set; } = false;

        /// <summary>
        /// Minutes before a marks session expires.
        /// </summary>
        public int MarksSessionExpirationInMinutes { get; set; } = 60;

        /// <summary>
        /// Null means no discriminator is added.
        /// </summary>
        public string FromAppDiscriminator { get; set; } = null;

        public string PrivacyPolicyUrl { get; set; } = null;

        /// <summary>
        /// Comma separated names split by ForbiddenVirtualCameras; empty or null lifts the
        /// restriction.
        /// </summary>
        public string VirtualCameraBlacklist { get; set; } = "ManyCam,Virtual,OBS,Iriun";

        /// <summary>
        /// Also picks the validation link: true gives /validate, false gives
        /// /private/document/validate.
        /// </summary>
        public bool EnableDocumentValidationInThePublicArea { get; set; } = true;

        public bool DisableLTV { get; set; } = false;

        public bool DisableRefuseSignature { get; set; } = false;

        public bool DisableNotifyParticipantsOnDocumentDeleted { get; set; } = false;

        public bool PublicBatchSignatureEnabled { get; set; } = false;

        public bool IncludeQrCodeInEmailNotifications { get; set; } = false;

        public bool UseMonotonicDashboard { get; set; } = false;

        public bool DisableWebPkiQrCodeSignature { get; set; } = false;

        public bool PublicUploadEnabled { get; set; } = true;
        /// <summary>
        /// Number of users handled per identifier synchronization batch.
        /// </summary>
        public int SynchronizeIdentifiersBatchSize { get; set; } = 500;

        /// <summary>
        /// Number of days to retain failed Hangfire jobs before cleanup. Default is 90 days.
        /// Set to 0 to disable cleanup (keep jobs indefinitely).
        /// </summary>
        public int FailedJobsRetentionDays { get; set; } = 90;

        /// <summary>
        /// Maximum number of failed jobs to cleanup per job run. Default is 100,000.
        /// This prevents locking the database table for too long.
        /// </summary>
        public int MaxFailedJobsToCleanupByJobRun { get; set; } = 100000;

        /// <summary>
        /// Command timeout in seconds for database operations in CleanupFailedHangfireJobsJob.
        /// Helps prevent table locks on very large tables. Default is 300 seconds (5 minutes).
        /// </summary>
        public int CleanupFailedHangfireJobsCommandTimeoutSeconds { get; set; } = 300;

    }


}
