/*
 * Builds download and preview links for a whole document or for one of its files, and lists a
 * document's audit events. Each ticket method maps the requested content to a route segment and an
 * event type. It records that event through business.SaveEventAsync together with
 * flowActionService, and only then returns the link from accessTicketProvider.GetDownloadLink. For
 * documents in an external flow, the document ticket method first checks the caller's permissions
 * and can throw before anything is recorded. Both ticket methods use buildPreviewParameter, so
 * document and file links mark previews with the same "-preview" suffix.
 */
using Melsano.Signer.Api.Webhooks;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Melsano.Pki;
using System.Security.Claims;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Error;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Services.Integrations.Pdfs;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Http;
using Melsano.Signer.Site.Services.DocumentAccessValidationHandlers;
using Melsano.Spa.Engine.Entities;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.Authorization;
using Melsano.Pki.Pades;
using Melsano.Signer.Site.Services.IdentifierHandlers;
using Melsano.Signer.Site.Services.Integrations.Pdfs.Models;
using Microsoft.AspNetCore.DataProtection.Repositories;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Concurrent;
using Hangfire;
using Melsano.Commons.BlobStorage.Azure;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Integrations.Telrivik.LocalProxy;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Services.CloudSignatureSession;
using System.Net.Http;
using Melsano.Signer.Site.Services.Authenticator;
using Melsano.Spa.Engine.Jobs;
using Microsoft.AspNetCore.Authorization.Infrastructure;
using Microsoft.AspNetCore.Http.Timeouts;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Primitives;
using OneOf;
using Polly;
using System.Dynamic;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using Melsano.Commons.BlobStorage;
using Melsano.Spa.Api.Users;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Http;
using Task = System.Threading.Tasks.Task;
using Hangfire.Client;
using Hangfire.States;
using Microsoft.Extensions.Caching.Distributed;
using Melsano.Pki.BrazilTrustServices;

namespace Melsano.Signer.Site.Business;

public partial class DocumentService
{
    /// <summary>
    /// Readonly collaborators set once when the service is built; the methods in this part use
    /// roleAuthorizationService, exception, business, flowActionService, eventRepository and mc.
    /// </summary>
    private readonly ILogger<DocumentService> logger;
    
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
    private readonly FlowActionService flowActionService;
    private readonly SignedDocumentService signedDocumentService;
    private readonly NotificationService notificationService;
    private readonly CertificateService certificateService;
    private readonly IAuthorizationService authService;
    private readonly DocumentUserService documentUserService;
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
    private readonly SubscriptionRepository subscriptionRepository;
    private readonly DocumentMarkService documentMarkService;
    private readonly DocumentMarkRepository documentMarkRepository;
    private readonly TransactionService transactionService;
    private readonly XmlNamespaceRepository xmlNamespaceRepository;
    private readonly ISigningTagsHelper signingTagsHelper;
    private readonly PdfFormService pdfFormService;
    private readonly ApproverService approverService;
    private readonly IOptions<ElectronicSignatureConfig> electronicSignatureConfig;
    private readonly IdentifierHandlerProvider identifierHandlerProvider;
    private readonly DocumentTypesConfig documentTypesConfig;
    private readonly UserService userService;
    private readonly DocumentUserRepository documentUserRepository;
    private readonly IOptions<ValidationStampConfig> validationStampConfig;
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
    private readonly IOptions<Melsano.Scanner.Client.ScannerOptions> scannerOptions;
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
    private readonly EventRepository eventRepository;
    private readonly SignatureTypesConfig signatureTypesConfig;
    private readonly IHttpContextAccessor httpContextAccessor;
    private readonly CloudSignatureSessionService cloudSignatureSessionService;
    private readonly SignerDateFormatter signerDateFormatter;
    private readonly IdentifierScopeConfig identifierScopeConfig;
    private readonly DocumentAccessValidationConfig documentAccessValidationConfig;
    private readonly DocumentAccessValidationHandlerProvider documentAccessValidationHandlerProvider;
    private readonly TelrivikConfig telrivikConfig;
    private readonly PdfApiService pdfApiService;


    /// <summary>
    /// Returns "-preview" only when preview is true; null and false both give an empty string, so
    /// callers can append the result to a route segment without checking it first.
    /// </summary>
    private string buildPreviewParameter(bool? preview)
    {
        string previewParameter = string.Empty;
        if (preview.HasValue && preview.Value) 
        {
            previewParameter = "-preview";
        }
        return previewParameter;
    }

    /// <summary>
    /// Checks access, records an authorization event and returns a link for one representation of
    /// the whole document; the ticket argument is handed to the saved event unchanged and may be
    /// null.
    /// </summary>
    public async Task<string> GenerateDocumentDownloadTicketAsync(
        Document document, 
        Melsano.Signer.Api.DocumentTicketType type, 
        ClaimsPrincipal? claims,
        bool preview,
        string ipAddress,
        string ticket = null)
    {
        EventTypes downloadEventType;

        // Permissions are checked only when a principal is supplied; with null claims no
        // permission check happens in this method and it goes straight to building the link.
        if (claims is not null)
        {
            var permissions = roleAuthorizationService.GetPermissions(claims, document);

            // The extra check applies only to documents with an external flow and only to the
            // printer-friendly, signature-marks and signatures outputs; original,
            // original-with-marks, signing-tags and manifest links are never blocked here.
            if (document.HasExternalFlow)
            {
                var blockPreview = 
                    type == Melsano.Signer.Api.DocumentTicketType.PrinterFriendly ||
                    type == Melsano.Signer.Api.DocumentTicketType.SignatureMarks ||
                    type == Melsano.Signer.Api.DocumentTicketType.Signatures;

                if (blockPreview)
                {
                    // A preview is allowed while the flow is still running, but a preview after
                    // the flow is concluded, or any real download, needs ViewExternalFlowDocument.
                    // Example: a Signatures preview on a running external flow passes without the
                    // permission, while the same request after conclusion throws
                    // CannotViewExternalFlowDocument.
                    if (document.IsFlowConcluded || !preview)
                    {
                        if (!permissions.Contains(Permissions.ViewExternalFlowDocument))
                            throw exception.Api(ErrorCodes.CannotViewExternalFlowDocument);
                    }
                }
            }
        }

        // This route segment is appended after the document id; any type without its own case
        // below falls to the default and maps to "original".
        string url;
        switch (type)
        {
            case Melsano.Signer.Api.DocumentTicketType.PrinterFriendly:
            {
                url = "printer-friendly";
                break;
            }

            case Melsano.Signer.Api.DocumentTicketType.SignatureMarks:
            {
                url = "signature-marks";
                break;
            }

            case Melsano.Signer.Api.DocumentTicketType.Signatures:
            {
                url = "signatures";
                break;
            }

            case Melsano.Signer.Api.DocumentTicketType.OriginalWithMarks:
            {
                url = "original-with-marks";
                break;
            }

            case Melsano.Signer.Api.DocumentTicketType.SigningTags:
            {
                url = "signing-tags";
                break;
            }
            
            case Melsano.Signer.Api.DocumentTicketType.SignaturesManifest:
            {
                url = "signatures-manifest";
                break;
            }

            default:
            {
                url = "original";
                break;
            }
        }

        // Every preview records the same generic preview event, whatever the type. Only real
        // downloads get a type-specific event, and any type without its own case in the inner
        // switch is recorded as an original download.
        if (preview)
        {
            downloadEventType = EventTypes.DocumentPreviewAuthorized;
        }
        else
        {
            switch (type)
            {
                case Melsano.Signer.Api.DocumentTicketType.PrinterFriendly:
                {
                    downloadEventType = EventTypes.PrinterFriendlyDocumentDownloadAuthorized;
                    break;
                }

                case Melsano.Signer.Api.DocumentTicketType.SignatureMarks:
                {
                    downloadEventType = EventTypes.SignedMarksDocumentDownloadAuthorized;
                    break;
                }

                case Melsano.Signer.Api.DocumentTicketType.Signatures:
                {
                    downloadEventType = EventTypes.SignedDocumentDownloadAuthorized;
                    break;
                }

                case Melsano.Signer.Api.DocumentTicketType.OriginalWithMarks:
                {
                    downloadEventType = EventTypes.OriginalWithMarksDocumentDownloadAuthorized;
                    break;
                }

                case Melsano.Signer.Api.DocumentTicketType.SigningTags:
                {
                    downloadEventType = EventTypes.SigningTagsDocumentDownloadAuthorized;
                    break;
                }
                
                default:
                {
                    downloadEventType = EventTypes.OriginalDocumentDownloadAuthorized;
                    break;
                }
            }
        }

        // The event is saved before the link is created, so if saving throws, the caller gets no
        // link.
        await business.SaveEventAsync(
            document, 
            ipAddress, 
            ticket, 
            downloadEventType,
            flowActionService);        

        // Example: a Signatures preview for a document gives the path
        // "/api/documents/{id}/signatures-preview" before it is turned into a download link.
        return accessTicketProvider.GetDownloadLink(
            $"/api/documents/{document.Id}/{url}{buildPreviewParameter(preview)}");
    }

    /// <summary>
    /// Lists every event stored for the document, newest first by the event's UTC date, and
    /// converts each one to an API model with mc.ToModel.
    /// </summary>
    public async Task<List<Melsano.Signer.Api.Documents.DocumentEventModel>> GetDocumentEventsAsync(
        Guid documentId
    )
    {
        var events = (await eventRepository
            .SelectByDocumentAsync(documentId))
            .OrderByDescending(e => e.Event.DateUtc)
            .ToList();

        return events.ConvertAll(e =>
        {
            return mc.ToModel(e);
        });
    }

    /// <summary>
    /// Makes no permission check on the caller. It builds a link for a single result or
    /// envelope-part file, records the matching event against the file's parent document with the
    /// file id attached, and returns the link.
    /// </summary>
    public async Task<string> GenerateDocumentFileDownloadTicketAsync(
        DocumentFile file,
        bool printVersion,
        string ipAddress,
        bool? preview = null,
        string ticket = null)
    {
        string previewParameter = buildPreviewParameter(preview);
        string url;

        // The printer-friendly route is used only for signed files; asking for the print version
        // of an unsigned file falls back to the plain file link. Example: a signed file with
        // preview true gives "/{fileId}/printer-friendly-preview", while an unsigned one gives
        // "-preview/{fileId}", so the final path is "/api/documents/files-preview/{fileId}".
        if (printVersion && file.IsSigned)
        {
            url = $"/{file.Id}/printer-friendly{previewParameter}";
        }
        else
        {
            url = $"{previewParameter}/{file.Id}";
        }

        EventTypes eventType;
        // The file type chooses the event, and a null preview counts as a download because
        // GetValueOrDefault yields false. Any other file type throws NotSupportedException, so no
        // event is saved, even though the URL has already been built.
        switch (file.Type)
        {
            case DocumentFileTypes.Result:
            {
                eventType = preview.GetValueOrDefault() ? EventTypes.DocumentFilePreviewAuthorized : EventTypes.DocumentFileDownloadAuthorized;
                break;
            }

            case DocumentFileTypes.EnvelopePart:
            {
                eventType = preview.GetValueOrDefault() ? EventTypes.EnvelopeFilePreviewAuthorized : EventTypes.EnvelopeFileDownloadAuthorized;
                break;
            }

            default: 
            {
                throw new NotSupportedException();
            }
        }

        // The event goes to the file's parent document, with file.Id passed as the extra argument.
        // As with whole documents, it is saved before the link is returned, so a failure here
        // means no link.
        await business.SaveEventAsync(
            file.Document,
            ipAddress,
            ticket,
            eventType,
            flowActionService,
            file.Id);

        // The fixed "/api/documents/files" prefix is joined with whichever suffix the branch above
        // built; in the non-print case the preview suffix attaches directly to "files".
        return accessTicketProvider.GetDownloadLink(
            $"/api/documents/files{url}");
    }
}
