/*
 * Builds downloadable CSV templates and holds the constructor that stores the injected
 * repositories, services and settings this service uses. GenerateCsvTemplateAsync takes its header
 * columns from one of three sources: a fixed default set of signer columns, the fillable keys of a
 * template, or the text form fields of an uploaded PDF. It writes a two-line CSV (separator hint,
 * then header) into temporary blob storage under an id. It then hands that id to
 * generateCsvDownloadTicket, which turns it into a ticketed download link returned as the ticket's
 * location. The CSV blob must be fully written and closed before the link is produced, and the
 * code keeps that order.
 */
using Amazon.S3.Model;
using DocumentFormat.OpenXml.Drawing.Diagrams;
using DocumentFormat.OpenXml.EMMA;
using DocumentFormat.OpenXml.Wordprocessing;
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
using Melsano.Spa.Engine.Services;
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
using Attachment = Melsano.Signer.Site.Entities.Attachment;
using Certificate = Melsano.Signer.Site.Entities.Certificate;
using Contact = Melsano.Signer.Site.Entities.Contact;
using Document = Melsano.Signer.Site.Entities.Document;
using User = Melsano.Signer.Site.Entities.User;
using Template = Melsano.Signer.Site.Entities.Template;

namespace Melsano.Signer.Site.Business
{
    public partial class DocumentService
    {
        /// <summary>
        /// Holds the unwrapped configuration object, taken from the options wrapper once in the
        /// constructor, so members read its properties directly rather than through Value.
        /// </summary>
        private readonly CentralizedLinkConfig centralizedLinkConfig;
        private readonly ClickwrapConsentService clickwrapConsentService;
        private readonly BiometricConsentService biometricConsentService;
        private readonly Spa.Engine.Services.IAccessTicketProvider accessTicketProvider;
        private readonly SignatureSheetService signatureSheetService;
        private readonly IStringLocalizer<Error.ErrorModelResource> errorLocalizer;
        private readonly Services.Authenticator.AuthenticatorService authenticatorService;
        private readonly Services.ITimeService timeService;
        private readonly AnchoredMarkService anchoredMarkService;
        /// <summary>
        /// Kept as the IOptions wrapper rather than unwrapped, so code using it must go through
        /// Value; the same holds for digitalSignatureConfig and homologationWatermarkConfig below.
        /// </summary>
        private readonly IOptions<Spa.Engine.Configuration.GeneralConfig> generalConfig;
        private readonly IOptions<DigitalSignatureConfig> digitalSignatureConfig;
        private readonly Services.IObserverTicketProvider observerTicketProvider;
        private readonly DocumentGroupRepository documentGroupRepository;
        private readonly Spa.Engine.Services.IJobScheduler jobScheduler;
        private readonly IOptions<HomologationWatermarkConfig> homologationWatermarkConfig;
        private readonly HomologationWatermarkService homologationWatermarkService;
        private readonly SocialNameFormatter socialNameFormatter;
        /// <summary>
        /// SQL Server reports error number 1205 when a transaction is chosen as a deadlock victim,
        /// so a SqlException carrying this number identifies that case.
        /// </summary>
        private const int SqlDeadlockErrorNumber = 1205;

        /// <summary>
        /// Receives every dependency through constructor injection and copies each into a field.
        /// Options passed as IOptions are handled two ways: some are unwrapped with Value here and
        /// stored as plain config objects, while others are stored as the wrapper. Changing which
        /// form a field holds means changing every use of that field.
        /// </summary>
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
            this.socialNameFormatter = socialNameFormatter;
            this.biometricConsentService = biometricConsentService;
            // Unwrapped here, unlike generalConfig and homologationWatermarkConfig, which keep
            // their IOptions wrapper.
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
            // Stored still wrapped, matching the IOptions type of the generalConfig field.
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
        /// Chooses the header columns by input. An empty uploadedTemplateId gives the three default
        /// signer columns and ignores any template. A non-empty id plus a template gives the
        /// template's fillable keys. A non-empty id without a template is read as the blob name of
        /// an uploaded PDF, whose text form fields become the columns. The first two cases swap in
        /// a fresh GUID as the output id. The PDF case reuses the upload id, but writes to the Temp
        /// folder rather than Uploads. The result carries only a download link, not the CSV
        /// content.
        /// </summary>
        public async Task<TicketModel> GenerateCsvTemplateAsync(string uploadedTemplateId, string filename, Template? template)
        {
            // Starts empty but is replaced in every branch below, so headers are never built from
            // this initial value.
            HashSet<string> fields = [];

            if (string.IsNullOrEmpty(uploadedTemplateId))
            {
                // A new GUID names both the Temp blob and the download route, since there is no
                // upload id to reuse.
                uploadedTemplateId = Guid.NewGuid().ToString();
                // Default columns for one signer; with no other source, the CSV header becomes
                // [filename] followed by these three.
                fields = ["Signer_1.Name", "Signer_1.Identifier", "Signer_1.Email"];
            }
            else if (template is not null)
            {
                // The template's keys become the columns. The id is regenerated afterwards so the
                // CSV gets its own new name instead of the id the caller passed.
                fields = templateService.GetFillableFieldKeys(template);
                uploadedTemplateId = Guid.NewGuid().ToString();
            }
            else
            {
                // Reads the uploaded PDF from the Uploads folder. The CSV written below lands in
                // Temp under this same id, so the upload itself is not overwritten.
                var pdf = await blobStorage.GetAsync(BlobStorageFolders.Uploads, uploadedTemplateId);
                // Only text form fields are taken from the PDF; the set keeps each field name
                // once.
                fields = pdfFormService.ReadPdfFormFields(pdf).TextFields;
            }

            // Quotes each field name CSV-style, wrapping it in double quotes and doubling any
            // inner quote. For example, Signer_1.Name becomes "Signer_1.Name" and a"b becomes
            // "a""b". A field name containing the separator therefore stays one column. [filename]
            // is put first and left unquoted. The sequence is lazy and is only built when
            // string.Join runs.
            var headers = fields.Select(f => "\"" + f.Replace("\"", "\"\"") + "\"").Prepend("[filename]");

            // The first entry of the configured delimiter list is used both in the SEP hint and to
            // join the header, so the two lines always agree.
            char separator = Constants.CsvDelimiters.First();
            // The stream is opened in Temp under the chosen id. The nested usings dispose the
            // writer first, flushing its buffer into the stream, and then close the stream, all
            // before the ticket is built. Moving the return or the ticket inside this block could
            // expose a link to an incomplete blob.
            using (var csvTemplateFileStream = await blobStorage.OpenWriteAsync(BlobStorageFolders.Temp, uploadedTemplateId))
            using (var writer = new StreamWriter(csvTemplateFileStream, Encoding.GetEncoding("ISO-8859-1")))
            {
                // The SEP= first line is a spreadsheet convention that names the column separator.
                // With a semicolon, for example, it reads SEP=; and tells the reader how to split
                // the header line below.
                writer.WriteLine($"SEP={separator}");
                // The header row is the only data row; the file contains just these two lines,
                // ready for the caller to fill in rows.
                writer.WriteLine(string.Join(separator, headers));
            }

            // Only the download location is returned. The caller fetches the CSV through that link
            // rather than receiving its bytes here.
            var csvTemplateData = new TicketModel()
            {
                Location = generateCsvDownloadTicket(uploadedTemplateId, filename)
            };

            return csvTemplateData;
        }

        /// <summary>
        /// Builds a ticketed link to the csv-template download route for the given blob id. The
        /// filename is appended afterwards as an extra query parameter, so it sits outside the path
        /// given to the ticket provider.
        /// </summary>
        private string generateCsvDownloadTicket(string id, string filename)
        {
            // The access ticket provider turns the route, which embeds the blob id, into a
            // download link; the id must match the Temp blob just written or the download would
            // find nothing.
            var downloadTicketUrl = accessTicketProvider.GetDownloadLink($"/api/documents/csv-template/{id}");
            // Appends the requested filename to the link as given, after the provider has built
            // it, so the name is not part of the ticketed path.
            downloadTicketUrl += "&filename=" + filename;
            return downloadTicketUrl;
        }
    }
}
