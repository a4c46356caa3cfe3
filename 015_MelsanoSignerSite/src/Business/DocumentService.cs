using Amazon.S3.Model;
using DocumentFormat.OpenXml.Drawing.Diagrams;
using DocumentFormat.OpenXml.EMMA;
using DocumentFormat.OpenXml.Wordprocessing;
using Melsano.Cloudhub.Api.Tagging;
using Melsano.Cloudhub.Api.Tagging.Model;
using Melsano.Cloudhub.ClientCore;
using Melsano.Pki;
using Melsano.Scanner.Client;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Services.CloudSignatureSession;
using Melsano.Signer.Site.Services.DocumentAccessValidationHandlers;
using Melsano.Signer.Site.Services.IdentifierHandlers;
using Melsano.Signer.Site.Services.Integrations.Pdfs;
using Melsano.Signer.Site.Services.Mail;
using Melsano.Signer.Site.Services.Validations;
using Melsano.Signer.Site.Services.Validations.Scopes;
using MailKit.Search;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using Microsoft.Graph.Models.ExternalConnectors;
using System.Data.Common;
using System.Drawing.Printing;
using System.Runtime.ConstrainedExecution;
using System.Security.Claims;
using System.Text;
using System.Text.Json;
using ApproverCompletion = Melsano.Signer.Site.Classes.ApproverCompletion;
using Attachment = Melsano.Signer.Site.Entities.Attachment;
using Certificate = Melsano.Signer.Site.Entities.Certificate;
using Contact = Melsano.Signer.Site.Entities.Contact;
using Document = Melsano.Signer.Site.Entities.Document;
using SigningStep = Melsano.Signer.Site.Classes.SigningStep;
using User = Melsano.Signer.Site.Entities.User;
using Template = Melsano.Signer.Site.Entities.Template;

namespace Melsano.Signer.Site.Business
{
    public partial class DocumentService
    {
        private readonly IdentifierScopeConfig identifierScopeConfig;
        private readonly DocumentAccessValidationConfig documentAccessValidationConfig;
        private readonly DocumentAccessValidationHandlerProvider documentAccessValidationHandlerProvider;
        private readonly CentralizedLinkConfig centralizedLinkConfig;
        private readonly ClickwrapConsentService clickwrapConsentService;
        private readonly BiometricConsentService biometricConsentService;
        private readonly ILogger<DocumentService> logger;
        private readonly Spa.Engine.Services.IAccessTicketProvider accessTicketProvider;
        private readonly AppGeneralConfig appGeneralConfig;
        private readonly DocumentDownloadConfig documentDownloadConfig;
        private readonly ModelConverter mc;
        private readonly AttachmentService attachmentService;
        private readonly AppDbContext dbContext;
        private readonly BlobStorage blobStorage;
        private readonly BusinessService business;
        private readonly ExceptionBuilder exception;
        private readonly ApproverRepository approverRepository;
        private readonly UserRepository userRepository;
        private readonly DocumentRepository documentRepository;
        private readonly DocumentFileRepository documentFileRepository;
        private readonly CertificateRepository certificateRepository;
        private readonly SubscriptionService subscriptionService;
        private readonly SignatureSheetService signatureSheetService;
        private readonly FlowActionService flowActionService;
        private readonly SignedDocumentService signedDocumentService;
        private readonly NotificationService notificationService;
        private readonly CertificateService certificateService;
        private readonly IAuthorizationService authService;
        private readonly DocumentUserService documentUserService;
        private readonly IStringLocalizer<Error.ErrorModelResource> errorLocalizer;
        private readonly IStringLocalizer<PrinterFriendlyHelper> printerFriendlyLocalizer;
        private readonly FolderService folderService;
        private readonly IPrinterFriendlyHelper printerFriendlyHelper;
        private readonly PkiMarkHelper markHelper;
        private readonly SignatureService signatureService;
        private readonly RoleAuthorizationService roleAuthorizationService;
        private readonly FlowActionRepository flowActionRepository;
        private readonly ElectronicSignatureCertificateService electronicSignatureCertificateService;
        private readonly ElectronicSignatureAuthenticationService electronicSignatureAuthenticationService;
        private readonly ObserverService observerService;
        private readonly HsmConfig hsmConfig;
        private readonly NotarizeConfig notarizeConfig;
        private readonly IFlowActionTicketProvider flowActionTicketProvider;
        private readonly Services.Authenticator.AuthenticatorService authenticatorService;
        private readonly Services.ITimeService timeService;
        private readonly SubscriptionRepository subscriptionRepository;
        private readonly DocumentMarkService documentMarkService;
        private readonly DocumentMarkRepository documentMarkRepository;
        private readonly TransactionService transactionService;
        private readonly XmlNamespaceRepository xmlNamespaceRepository;
        private readonly ISigningTagsHelper signingTagsHelper;
        private readonly PdfFormService pdfFormService;
        private readonly AnchoredMarkService anchoredMarkService;
        private readonly IOptions<Spa.Engine.Configuration.GeneralConfig> generalConfig;
        private readonly ApproverService approverService;
        private readonly IOptions<ElectronicSignatureConfig> electronicSignatureConfig;
        private readonly IOptions<DigitalSignatureConfig> digitalSignatureConfig;
        private readonly IdentifierHandlerProvider identifierHandlerProvider;
        private readonly DocumentTypesConfig documentTypesConfig;
        private readonly UserService userService;
        private readonly DocumentUserRepository documentUserRepository;
        private readonly IOptions<ValidationStampConfig> validationStampConfig;
        private readonly Services.IObserverTicketProvider observerTicketProvider;
        private readonly ContactRepository contactRepository;
        private readonly IOptions<VisualRepresentationConfig> visualRepresentationConfig;
        private readonly DocumentManifestService documentManifestService;
        private readonly AttachmentRepository attachmentRepository;
        private readonly NotificationRepository notificationRepository;
        private readonly SelfieImageService selfieImageService;
        private readonly JsonService jsonService;
        private readonly IOptions<BatchesConfig> batchesConfig;
        private readonly MailFormatter mailFormatter;
        private readonly ScanService scanService;
        private readonly IOptions<ScannerOptions> scannerOptions;
        private readonly DatavalidValidationService datavalidValidationService;
        private readonly ISignatureEvidencesVersionService signatureEvidencesVersionService;
        private readonly IOptions<EnvelopesConfig> envelopesConfig;
        private readonly ElectronicSignatureAuthenticationRepository electronicSignatureAuthenticationRepository;
        private readonly SettingService settingService;
        private readonly FileValidatorService fileValidatorService;
        private readonly SignatureInitialsImageService signatureInitialsImageService;
        private readonly ReminderRepository reminderRepository;
        private readonly ReminderService reminderService;
        private readonly SignRuleUserRepository signRuleUserRepository;
        private readonly DocumentTagRepository documentTagRepository;
        private readonly SignatureImageService signatureImageService;
        private readonly WebhookService webhookService;
        private readonly TemplateService templateService;
        private readonly TemplateValidationService templateValidationService;
        private readonly TemplateRepository templateRepository;
        private readonly FolderRepository folderRepository;
        private readonly DocumentGroupRepository documentGroupRepository;
        private readonly Spa.Engine.Services.IJobScheduler jobScheduler;
        private readonly EventRepository eventRepository;
        private readonly SignatureTypesConfig signatureTypesConfig;
        private readonly IHttpContextAccessor httpContextAccessor;
        private readonly CloudSignatureSessionService cloudSignatureSessionService;
        private readonly SignerDateFormatter signerDateFormatter;
        private readonly TelrivikConfig telrivikConfig;
        private readonly PdfApiService pdfApiService;
        private readonly IOptions<HomologationWatermarkConfig> homologationWatermarkConfig;
        private readonly HomologationWatermarkService homologationWatermarkService;
        private readonly SocialNameFormatter socialNameFormatter;
        /// <summary>
        /// SQL Server reports the victim of a deadlock with error number 1205.
        /// </summary>
        private const int SqlDeadlockErrorNumber = 1205;

        public DocumentService(ILogger<DocumentService> logger,
            AppDbContext dbContext,
            BlobStorage blobStorage,
            BusinessService business,
            IOptions<AppGeneralConfig> appGeneralConfig,
            ModelConverter mc,
            AttachmentService attachmentService,
            Spa.Engine.Services.IAccessTicketProvider accessTicketProvider,
            ExceptionBuilder exception,
            ApproverRepository approverRepository,
            UserRepository userRepository,
            DocumentRepository documentRepository,
            FlowActionService flowActionService,
            SignedDocumentService signedDocumentService,
            NotificationService notificationService,
            CertificateService certificateService,
            IAuthorizationService authService,
            DocumentUserService documentUserService,
            IStringLocalizer<Error.ErrorModelResource> errorLocalizer,
            FolderService folderService,
            IPrinterFriendlyHelper printerFriendlyHelper,
            IStringLocalizer<PrinterFriendlyHelper> printerFriendlyLocalizer,
            CertificateRepository certificateRepository,
            SubscriptionService subscriptionService,
            SignatureSheetService signatureSheetService,
            PkiMarkHelper markHelper,
            DocumentFileRepository documentFileRepository,
            SignatureService signatureService,
            RoleAuthorizationService roleAuthorizationService,
            FlowActionRepository flowActionRepository,
            ElectronicSignatureCertificateService electronicSignatureCertificateService,
            ElectronicSignatureAuthenticationService electronicSignatureAuthenticationService,
            ObserverService observerService,
            IOptions<HsmConfig> hsmConfig,
            IOptions<NotarizeConfig> notarizeConfig,
            IFlowActionTicketProvider flowActionTicketProvider,
            Services.Authenticator.AuthenticatorService authenticatorService,
            Services.ITimeService timeService,
            SubscriptionRepository subscriptionRepository,
            DocumentMarkService documentMarkService,
            DocumentMarkRepository documentMarkRepository,
            TransactionService transactionService,
            XmlNamespaceRepository xmlNamespaceRepository,
            ISigningTagsHelper signingTagsHelper,
            PdfFormService pdfFormService,
            AnchoredMarkService anchoredMarkService,
            IOptions<Spa.Engine.Configuration.GeneralConfig> generalConfig,
            ApproverService approverService,
            IOptions<ElectronicSignatureConfig> electronicSignatureConfig,
            IOptions<DigitalSignatureConfig> digitalSignatureConfig,
            UserService userService,
            IdentifierHandlerProvider identifierHandlerProvider,
            DocumentUserRepository documentUserRepository,
            IOptions<DocumentTypesConfig> documentTypesConfig,
            IOptions<ValidationStampConfig> validationStampConfig,
            Services.IObserverTicketProvider observerTicketProvider,
            ContactRepository contactRepository,
            IOptions<VisualRepresentationConfig> visualRepresentationConfig,
            DocumentManifestService documentManifestService,
            AttachmentRepository attachmentRepository,
            NotificationRepository notificationRepository,
            ScanService scanService,
            IOptions<ScannerOptions> scannerOptions,
            SelfieImageService selfieImageService,
            JsonService jsonService,
            IOptions<BatchesConfig> batchesConfig,
            MailFormatter mailFormatter,
            DatavalidValidationService datavalidValidationService,
            ISignatureEvidencesVersionService signatureEvidencesVersionService,
            IOptions<EnvelopesConfig> envelopesConfig,
            ElectronicSignatureAuthenticationRepository electronicSignatureAuthenticationRepository,
            SettingService settingService,
            FileValidatorService fileValidatorService,
            SignatureInitialsImageService signatureInitialsImageService,
            ReminderRepository reminderRepository,
            ReminderService reminderService,
            SignRuleUserRepository signRuleUserRepository,
            DocumentTagRepository documentTagRepository,
            SignatureImageService signatureImageService,
            WebhookService webhookService,
            TemplateService templateService,
            TemplateValidationService templateValidationService,
            TemplateRepository templateRepository,
            FolderRepository folderRepository,
            DocumentGroupRepository documentGroupRepository,
            Spa.Engine.Services.IJobScheduler jobScheduler,
            EventRepository eventRepository,
            IOptions<SignatureTypesConfig> signatureTypesConfig,
            IHttpContextAccessor httpContextAccessor,
            CloudSignatureSessionService cloudSignatureSessionService,
            SignerDateFormatter signerDateFormatter,
            IOptions<IdentifierScopeConfig> identifierScopeConfig,
            IOptions<DocumentAccessValidationConfig> documentAccessValidationConfig,
            DocumentAccessValidationHandlerProvider documentAccessValidationHandlerProvider,
            PdfApiService pdfApiService,
            IOptions<DocumentDownloadConfig> documentDownloadConfig,
            ClickwrapConsentService clickwrapConsentService,
            IOptions<TelrivikConfig> telrivikConfig,
            IOptions<HomologationWatermarkConfig> homologationWatermarkConfig,
            HomologationWatermarkService homologationWatermarkService,
            SocialNameFormatter socialNameFormatter,
            IOptions<CentralizedLinkConfig> centralizedLinkConfig,
            BiometricConsentService biometricConsentService)
        {
            // Some options are unwrapped once here through .Value. The ones kept as IOptions are
            // read where they are used.
            this.socialNameFormatter = socialNameFormatter;
            this.biometricConsentService = biometricConsentService;
            this.centralizedLinkConfig = centralizedLinkConfig.Value;
            this.dbContext = dbContext;
            this.logger = logger;
            this.blobStorage = blobStorage;
            this.business = business;
            this.appGeneralConfig = appGeneralConfig.Value;
            this.documentDownloadConfig = documentDownloadConfig.Value;
            this.mc = mc;
            this.attachmentService = attachmentService;
            this.accessTicketProvider = accessTicketProvider;
            this.exception = exception;
            this.approverRepository = approverRepository;
            this.userRepository = userRepository;
            this.documentRepository = documentRepository;
            this.documentFileRepository = documentFileRepository;
            this.certificateRepository = certificateRepository;
            this.flowActionService = flowActionService;
            this.signedDocumentService = signedDocumentService;
            this.notificationService = notificationService;
            this.certificateService = certificateService;
            this.authService = authService;
            this.documentUserService = documentUserService;
            this.errorLocalizer = errorLocalizer;
            this.folderService = folderService;
            this.subscriptionService = subscriptionService;
            this.signatureSheetService = signatureSheetService;
            this.printerFriendlyHelper = printerFriendlyHelper;
            this.printerFriendlyLocalizer = printerFriendlyLocalizer;
            this.markHelper = markHelper;
            this.signatureService = signatureService;
            this.roleAuthorizationService = roleAuthorizationService;
            this.flowActionRepository = flowActionRepository;
            this.electronicSignatureCertificateService = electronicSignatureCertificateService;
            this.electronicSignatureAuthenticationService = electronicSignatureAuthenticationService;
            this.observerService = observerService;
            this.hsmConfig = hsmConfig.Value;
            this.notarizeConfig = notarizeConfig.Value;
            this.flowActionTicketProvider = flowActionTicketProvider;
            this.authenticatorService = authenticatorService;
            this.timeService = timeService;
            this.subscriptionRepository = subscriptionRepository;
            this.documentMarkService = documentMarkService;
            this.documentMarkRepository = documentMarkRepository;
            this.transactionService = transactionService;
            this.xmlNamespaceRepository = xmlNamespaceRepository;
            this.signingTagsHelper = signingTagsHelper;
            this.pdfFormService = pdfFormService;
            this.anchoredMarkService = anchoredMarkService;
            this.generalConfig = generalConfig;
            this.approverService = approverService;
            this.electronicSignatureConfig = electronicSignatureConfig;
            this.digitalSignatureConfig = digitalSignatureConfig;
            this.identifierHandlerProvider = identifierHandlerProvider;
            this.documentTypesConfig = documentTypesConfig.Value;
            this.userService = userService;
            this.documentUserRepository = documentUserRepository;
            this.validationStampConfig = validationStampConfig;
            this.observerTicketProvider = observerTicketProvider;
            this.contactRepository = contactRepository;
            this.visualRepresentationConfig = visualRepresentationConfig;
            this.documentManifestService = documentManifestService;
            this.attachmentRepository = attachmentRepository;
            this.notificationRepository = notificationRepository;
            this.scanService = scanService;
            this.scannerOptions = scannerOptions;
            this.selfieImageService = selfieImageService;
            this.datavalidValidationService = datavalidValidationService;
            this.signatureEvidencesVersionService = signatureEvidencesVersionService;
            this.envelopesConfig = envelopesConfig;
            this.electronicSignatureAuthenticationRepository = electronicSignatureAuthenticationRepository;
            this.settingService = settingService;
            this.fileValidatorService = fileValidatorService;
            this.signatureInitialsImageService = signatureInitialsImageService;
            this.reminderRepository = reminderRepository;
            this.reminderService = reminderService;
            this.documentTagRepository = documentTagRepository;
            this.signatureImageService = signatureImageService;
            this.webhookService = webhookService;
            this.templateService = templateService;
            this.templateValidationService = templateValidationService;
            this.templateRepository = templateRepository;
            this.folderRepository = folderRepository;
            this.documentGroupRepository = documentGroupRepository;
            this.jsonService = jsonService;
            this.batchesConfig = batchesConfig;
            this.mailFormatter = mailFormatter;
            this.signRuleUserRepository = signRuleUserRepository;
            this.jobScheduler = jobScheduler;
            this.eventRepository = eventRepository;
            this.signatureTypesConfig = signatureTypesConfig.Value;
            this.httpContextAccessor = httpContextAccessor;
            this.cloudSignatureSessionService = cloudSignatureSessionService;
            this.signerDateFormatter = signerDateFormatter;
            this.identifierScopeConfig = identifierScopeConfig.Value;
            this.documentAccessValidationConfig = documentAccessValidationConfig.Value;
            this.documentAccessValidationHandlerProvider = documentAccessValidationHandlerProvider;
            this.pdfApiService = pdfApiService;
            this.clickwrapConsentService = clickwrapConsentService;
            this.telrivikConfig = telrivikConfig.Value;
            this.homologationWatermarkConfig = homologationWatermarkConfig;
            this.homologationWatermarkService = homologationWatermarkService;
        }

        /// <summary>
        /// Turns a nullable flag into the path suffix used by the download routes. True gives
        /// "-preview", while false and null both give an empty string.
        /// </summary>
        private string buildPreviewParameter(bool? preview)
        {
            string previewString = string.Empty;
            if (preview is not null && preview.Value)
                previewString = "-preview";

            return previewString;
        }

        /// <summary>
        /// Records an audit event and returns a download link for one rendering of a document. The
        /// permission check runs only when claims are given; with null claims nothing is checked
        /// here.
        /// </summary>
        public async Task<string> GenerateDocumentDownloadTicketAsync(Document document, DocumentTicketType type, ClaimsPrincipal claims, bool preview, string ipAddress, string ticket = null)
        {
            if (claims is not null)
            {
                var permissions = roleAuthorizationService.GetPermissions(claims, document);

                // For documents with an external flow, printer-friendly, signature-mark and signed
                // downloads need DocumentGetDownloadticket. The other ticket types are not gated
                // here.
                if (document.HasExternalFlow)
                {
                    if (type == DocumentTicketType.PrinterFriendly || type == DocumentTicketType.SignatureMark || type == DocumentTicketType.Signed)
                    {
                        // While the flow is still open, a preview passes without the permission.
                        // Once the flow is concluded, preview and non-preview requests alike need
                        // it.
                        if (document.IsFlowConcluded || preview is not true)
                        {
                            if (!permissions.Contains(Permissions.DocumentGetDownloadticket))
                                throw exception.Api(ErrorCodes.ExternalFlowForbiddenForInternalUsers);
                        }
                    }
                }
            }

            // The route segment for each type. VisualRepresentation maps to "signatures-manifest",
            // and any type without a case of its own falls back to "original".
            string method = type switch
            {
                DocumentTicketType.PrinterFriendly => "printer-friendly",
                DocumentTicketType.SignatureMark => "signature-marks",
                DocumentTicketType.Signed => "signatures",
                DocumentTicketType.OriginalWithMarks => "original-with-marks",
                DocumentTicketType.SigningTags => "signing-tags",
                DocumentTicketType.VisualRepresentation => "signatures-manifest",
                _ => "original"
            };

            // Any preview is logged as DocumentDownloadTicketIssuedForPreview, whatever the type.
            // Otherwise, types with no case of their own, VisualRepresentation among them, are
            // logged as an original download.
            EventTypes eventType;
            if (preview)
                eventType = EventTypes.DocumentDownloadTicketIssuedForPreview ;
            else
                eventType = type switch
                {
                    DocumentTicketType.PrinterFriendly => EventTypes.DocumentDownloadPrinterFriendlyDownloaded,
                    DocumentTicketType.SignatureMark => EventTypes.DocumentDownloadSignatureMarkDownloaded,
                    DocumentTicketType.Signed => EventTypes.DocumentDownloadSignedDownloaded,
                    DocumentTicketType.OriginalWithMarks => EventTypes.DocumentDownloadOriginalWithMarkDownloaded,
                    DocumentTicketType.SigningTags => EventTypes.DocumentDownloadSigningTagsDownloaded,
                    _ => EventTypes.DocumentDownloadOriginalDownloaded
                };


            // The event is saved before the link is returned, so it marks the issuing of the link
            // rather than a completed download. If saving throws, no link is returned.
            await business.SaveEventAsync(document: document, ipAddress, ticket, eventType, flowActionService);

            // A Signed ticket with preview true yields a link for
            // "/api/documents/{id}/signatures-preview". With preview false, it yields
            // "/api/documents/{id}/signatures".
            return accessTicketProvider.GetDownloadLink($"/api/documents/{document.Id}/{method}{buildPreviewParameter(preview)}");
        }

        /// <summary>
        /// Returns the document's events as models, one per stored event. A document with no events
        /// gives an empty list.
        /// </summary>
        public async Task<List<DocumentEventModel>> GetDocumentEventsAsync(Guid documentId)
        {
            var events = await eventRepository.SelectByDocumentAsync(documentId);
            return events.ConvertAll(e => mc.ToModel(e));
        }

        /// <summary>
        /// Works like the document ticket, but for a single file and with no permission check of
        /// its own. Here preview is nullable, and null is treated as false.
        /// </summary>
        public async Task<string> GenerateDocumentFileDownloadTicketAsync(DocumentFile file, bool printVersion, string ipAddress, bool? preview = null, string ticket = null)
        {
            string previewString = buildPreviewParameter(preview);

            // The preview suffix follows "printer-friendly" but comes before the file id on the
            // plain route. With preview true that gives
            // "/api/documents/files/{fileId}/printer-friendly-preview" or
            // "/api/documents/files-preview/{fileId}". A print version requested for an unsigned
            // file falls back to the plain file route.
            string location;
            if (printVersion && file.IsSigned)
                location = $"/{file.Id}/printer-friendly{previewString}";
            else
                location = $"{previewString}/{file.Id}";

            EventTypes eventType;
            // Only Document and EnvelopePart files are served. Any other type throws
            // NotSupportedException before an event is saved or a link is built.
            switch (file.Type)
            {
                case DocumentFileTypes.Document:
                    eventType = preview is not null && preview.Value ? EventTypes.DocumentFileDownloadTicketIssuedForPreview : EventTypes.DocumentFileDownloaded;
                    break;

                case DocumentFileTypes.EnvelopePart:
                    eventType = preview is not null && preview.Value ? EventTypes.DocumentFileDownloadTicketForEnvelopePartIssuedForPreview : EventTypes.DocumentFileDownloadedForEnvelopePart;
                    break;

                default:
                    throw new NotSupportedException();
            }

            // The event is filed under the owning document through file.Document, with the file id
            // attached so the specific file can be told apart.
            await business.SaveEventAsync(document: file.Document, ipAddress: ipAddress, ticket: ticket, type: eventType, flowActionService: flowActionService, fileId: file.Id);

            return accessTicketProvider.GetDownloadLink("/api/documents/files" + location);
        }

        /// <summary>
        /// Writes a CSV header template for batch creation to temporary blob storage and returns a
        /// download link for it. The columns come from one of three sources, tried in this order.
        /// </summary>
        public async Task<TicketModel> GenerateCsvTemplateAsync(string uploadedTemplateId, string filename, Template? template)
        {
            HashSet<string> fields = [];

            // With no upload id, a new id is made and the template holds only the three columns
            // for a first signer.
            if (string.IsNullOrEmpty(uploadedTemplateId))
            {
                uploadedTemplateId = Guid.NewGuid().ToString();
                fields = ["Signer_1.Name", "Signer_1.Identifier", "Signer_1.Email"];
            }
            else if (template is not null)
            {
                // With a stored template, its fillable field keys become the columns. A fresh id
                // replaces the one given, so the CSV is not stored under the uploaded id.
                fields = templateService.GetFillableFieldKeys(template);
                uploadedTemplateId = Guid.NewGuid().ToString();
            }
            else
            {
                // Otherwise the id names an uploaded PDF, and its text form fields become the
                // columns. The CSV is then written to Temp under the same id, apart from the copy
                // in Uploads.
                var pdf = await blobStorage.GetAsync(BlobStorageFolders.Uploads, uploadedTemplateId);
                fields = pdfFormService.ReadPdfFormFields(pdf).TextFields;
            }

            // Each field name is quoted with inner quotes doubled, as CSV expects: a field named
            // a"b becomes "a""b". "[filename]" is always the first column and is left unquoted.
            // Because fields is a set, no column repeats.
            var headers = fields.Select(f => "\"" + f.Replace("\"", "\"\"") + "\"").Prepend("[filename]");

            // The first configured delimiter is used, and the "SEP=" first line tells spreadsheet
            // programs which delimiter to split on.
            char separator = Constants.CsvDelimiters.First();
            // The writer is disposed before the link is built, so the blob is flushed and closed
            // before anyone can fetch it.
            using (var csvTemplateFileStream = await blobStorage.OpenWriteAsync(BlobStorageFolders.Temp, uploadedTemplateId))
            using (var writer = new StreamWriter(csvTemplateFileStream, Encoding.GetEncoding("ISO-8859-1")))
            {
                writer.WriteLine($"SEP={separator}");
                writer.WriteLine(string.Join(separator, headers));
            }

            var csvTemplateData = new TicketModel()
            {
                Location = generateCsvDownloadTicket(uploadedTemplateId, filename)
            };

            return csvTemplateData;
        }

        /// <summary>
        /// Builds the CSV download link and appends the filename as a query parameter. It uses
        /// '&amp;' rather than '?', so it expects the link from GetDownloadLink to carry a query
        /// string already.
        /// </summary>
        private string generateCsvDownloadTicket(string id, string filename)
        {
            var downloadTicketUrl = accessTicketProvider.GetDownloadLink($"/api/documents/csv-template/{id}");
            downloadTicketUrl += "&filename=" + filename;
            return downloadTicketUrl;
        }
    }
}
