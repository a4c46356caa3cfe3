using System;
using System.Collections.Generic;

namespace Melsano.Signer.Api.Settings;

public class AppGeneralConfigModel
{
    /// <summary>
    /// Enable authentication in documents
    /// </summary>
    public bool EnableDocumentAuthentication { get; set; }
    /// <summary>
    /// Enable billing settings
    /// </summary>
    public bool EnableBilling { get; set; }
    /// <summary>
    /// Enable signature positioning in documents
    /// </summary>
    public bool EnableSignaturePositioning { get; set; }
    /// <summary>
    /// Enable signature marks downloading in public area
    /// </summary>
    public bool EnableSignatureMarksDownload { get; set; }

    /// <summary>
    /// Enable printer friendly downloading in public area
    /// </summary>
    public bool EnablePrinterFriendlyDownload { get; set; }

    /// <summary>
    /// Enable signing tags downloading in public area
    /// </summary>
    public bool EnableSigningTagsDownload { get; set; }
    /// <summary>
    /// Send url to redirect when clicking on user manual button
    /// </summary>
    public string UserManualUrl { get; set; }
    /// <summary>
    /// Limit retrieved organization in combobox filter
    /// </summary>
    public int MaxItemsRetrievedInOrganizationFilter { get; set; }
    /// <summary>
    /// Limit retrieved folders in combobox filter
    /// </summary>
    public int MaxItemsRetrievedInFolderFilter { get; set; }
    /// <summary>
    /// Limit retrieved templates in combobox filter
    /// </summary>
    public int MaxItemsRetrievedInTemplateFilter { get; set; }

    /// <summary>
    /// Limit retrieved billing plans in combobox filter
    /// </summary>
    public int MaxItemsRetrievedInBillingPlanFilter { get; set; }

    /// <summary>
    /// Limit retrieved submitter in combobox filter
    /// </summary>
    public int MaxItemsRetrievedInSubmitterFilter { get; set; }

    /// <summary>
    /// Submit by filter
    /// </summary>
    public bool EnableSubmittedByFilter { get; set; }
    /// <summary>
    /// Defines if actions are ordered by default
    /// </summary>
    public bool AreActionsOrderedByDefault { get; set; }
    /// <summary>
    /// Filter certificates by identifier
    /// </summary>
    public bool FilterCertificatesByIdentifier { get; set; }
    /// <summary>
    /// Filter certificate by email
    /// </summary>
    public bool FilterCertificatesByEmailIfNoIdentifier { get; set; }
    /// <summary>
    /// Filter certificates by key usage
    /// </summary>
    public bool FilterCertificatesByKeyUsage { get; set; }
    /// <summary>
    /// Filter documents by pending for me
    /// </summary>
    public bool FilterDocumentsByPendingForMe { get; set; }
    /// <summary>
    /// Identifier type for CPF
    /// </summary>
    public IdentifierTypes IdentifierType { get; set; }
    /// <summary>
    /// If true, removes the powered by from app
    /// </summary>
    public bool HidePoweredBy { get; set; }
    /// <summary>
    /// If true, signer can define its e-mail from flow action
    /// </summary>
    public bool AllowSetFlowActionEmail { get; set; }
    /// <summary>
    /// If true, signer can define its phone number from flow action
    /// </summary>
    public bool AllowSetFlowActionPhoneNumber { get; set; }
    /// <summary>
    /// If true, all actions generated through API should have their countries defined.
    /// </summary>
    public bool IsCountryIdentifierRequired { get; set; }
    /// <summary>
    /// Gets the currency used on entire platform
    /// </summary>
    public string DefaultCurrency { get; set; }
    /// <summary>
    /// MimeTypes accepted in document upload
    /// </summary>
    public List<string> DocumentAcceptedMimeTypes { get; set; }
    /// <summary>
    /// MimeTypes accepted in attachment upload
    /// </summary>
    public List<string> AttachmentAcceptedMimeTypes { get; set; }
    /// <summary>
    /// Whether to enable video conferences or not when accessing a document in a public area
    /// </summary>
    public bool EnableVideoConferences { get; set; }
    /// <summary>
    /// Whether to hide the container links in the menu(consultar, perfil, inbox) for users accessing documents in the public area.(Does not involve users accessing documents via public link in the authenticated area.)
    /// </summary>
    public bool HidePublicAreaMenuLinks { get; set; }
    /// <summary>
    /// Whether to mask the user identifier or not in CPF.
    /// </summary>
    public bool MaskUserIdentifier { get; set; }
    /// <summary>
    /// Whether to mask the user e-mail address or not.
    /// </summary>
    public bool MaskUserEmailAddress { get; set; }
    /// <summary>
    /// Whether or not to allow access requests.
    /// </summary>
    public bool AllowAccessRequests { get; set; }
    /// <summary>
    /// Define how many signatures are allowed per validation round
    /// </summary>
    public int NumberSignaturesPerValidationRound { get; set; }
    /// <summary>
    /// Flow action title is displayed by default
    /// </summary>
    public bool FlowActionTitleDisplayedByDefault { get; set; }
    /// <summary>
    /// Url to an iframe containing a dynamic menu
    /// </summary>
    public string MenuIframeUrl { get; set; }
    /// <summary>
    /// Hide parcitipants list and order of actions for non managers
    /// </summary>
    public bool HideParticipantsListAndOrderOfActionsForNonManagers { get; set; }
    /// <summary>
    /// Disables pending flow actions API.
    /// </summary>
    public bool DisablePendingFlowActionsApi { get; set; }
    /// <summary>
    /// Document expiration time.
    /// </summary>
    public TimeSpan? DocumentExpirationTime { get; set; }
    /// <summary>
    /// Disables editing finished flows
    /// </summary>
    public bool DisableConcludedFlowEdit { get; set; }
    /// <summary>
    /// Disables organizations rename by non-instance admins
    /// </summary>
    public bool DisableOrganizationRenameByNonInstanceAdmin { get; set; }
    /// <summary>
    /// Enable createDocuments by default
    /// </summary>
    public bool AllowCreateDocumentsByDefault { get; set; }
    /// <summary>
    /// Require folder selection when creating documents
    /// </summary>
    public bool RequireFolderSelectionWhenCreatingDocuments { get; set; }
    /// <summary>
    /// Limit max webhooks by organization
    /// </summary>
    public int MaxWebhooksPerOrganization { get; set; }
    /// <summary>
    /// Email unsubscribe enabled
    /// </summary>
    public bool EmailUnsubscribeEnabled { get; set; }
    /// <summary>
    /// Enable createOrganizations by default
    /// </summary>
    public bool AllowCreateOrganizationsByDefault { get; set; }
    /// <summary>
    /// Enable signatures manifest download in document validation page
    /// </summary>
    public bool EnableSignaturesManifestDownloadInDocumentValidation { get; set; }
    /// <summary>
    /// Email address that receives user feedback from the support chat
    /// </summary>
    public string SupportEmailAddress { get; set; }
    /// <summary>
    /// Defines if the models are available for use.
    /// </summary>
    public bool TemplatesEnabled { get; set; }
    /// <summary>
    /// Blacklist of domains not allowed in video call
    /// </summary>
    public List<string> VCamBlacklist { get; set; }
    /// <summary>
    /// Hides the download option for documents that are still pending on public access.
    /// </summary>
    public bool HideDownloadOptionForPendingDocuments { get; set; }
    /// <summary>
    /// Whether or not to allow the signer to determine which step he starts signing in the public area.
    /// </summary>
    public bool EnableInitialStepForActionInPublicArea { get; set; }
    /// <summary>
    /// Disables refuse signature in the app.
    /// </summary>
    public bool DisableRefuseSignature { get; set; }
    /// <summary>
    /// Enables document validation in public area.
    /// </summary>
    public bool EnableDocumentValidationInThePublicArea { get; set; }
    /// <summary>
    /// Default app culture.
    /// </summary>
    public string DefaultCulture { get; set; }
    /// <summary>
    /// Disable notify participants when a document is deleted.
    /// </summary>
    public bool DisableNotifyParticipantsOnDocumentDeleted { get; set; }
    /// <summary>
    /// Enables public upload
    /// </summary>
    public bool PublicUploadEnabled { get; set; }
    /// <summary>
    /// Use monotonic dashboard style.
    /// </summary>
    public bool UseMonotonicDashboard { get; set; }
    /// <summary>
    /// Disables the webpki qr code signature, where the user scans it with a mobile device.
    /// </summary>
    public bool DisableWebPkiQrCodeSignature { get; set; }
    /// <summary>
    /// Allow basic and operator users to manage personal and organization contacts
    /// </summary>
    public bool AllowBasicAndOperatorUsersToManageContacts { get; set; }
    /// <summary>
    /// Certificate types offered as choices; null when unset.
    /// </summary>
    public List<CertificateTypes> CertificateTypeOptions { get; set; }

    /// <summary>
    /// Enables document pause (completionDate set to null) feature.
    /// </summary>
    public bool EnableDocumentPause { get; set; }
}
