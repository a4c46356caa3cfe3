/*
 * Exposes HTTP endpoints that build reports on documents, folders, invoices, organizations, users,
 * templates, events, certificates and terms of use, plus one endpoint that streams a finished
 * report file back. Most endpoints first authorize the caller, either with a permission attribute
 * or an explicit RequirePermissionAsync check against a loaded entity or subscription. They then
 * load data from a repository and pass it to ReportService, returning the TicketModel it gives
 * back. Some endpoints pass only the caller's user-agent id and the request to ReportService, and
 * the folder and invoice-by-date endpoints return nothing at all. Download reads from the Temp
 * blob folder by id.
 */
using System;
using System.Collections.Generic;
using System.Net.Mime;
using System.Threading.Tasks;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Reports;
using Melsano.Signer.Site.Authorization;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Authorization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.Signer.Site.Controllers
{
    /// <summary>
    /// All routes sit under api/reports; every field is readonly, set once in the constructor and
    /// only read by the endpoints.
    /// </summary>
    [ApiController]
    [Route("api/reports")]
    public class ReportsController : BusinessController
    {
        private readonly BlobStorage blobStorage;
        private readonly DocumentRepository documentRepository;   
        private readonly ReportService reportService;
        private readonly IAuthorizationService authService;
        private readonly InvoiceRepository invoiceRepository;
        private readonly FolderRepository folderRepository;
        private readonly SubscriptionRepository subscriptionRepository;
        private readonly EventRepository eventRepository;
        private readonly UserRepository userRepository;
        private readonly TemplateRepository templateRepository;
        private readonly CertificateRepository certificateRepository;

        public ReportsController(BlobStorage blobStorage, BusinessService businessService, 
                                 DocumentRepository documentRepository,
                                 ReportService reportService, IAuthorizationService authService,
                                 InvoiceRepository invoiceRepository,
                                 FolderRepository folderRepository,
                                 SubscriptionRepository subscriptionRepository,
                                 EventRepository eventRepository,
                                 UserRepository userRepository,
                                 TemplateRepository templateRepository,
                                 CertificateRepository certificateRepository) : base(businessService)
        {
            this.blobStorage = blobStorage;
            this.documentRepository = documentRepository;            
            this.reportService = reportService;
            this.authService = authService;
            this.invoiceRepository = invoiceRepository;
            this.folderRepository = folderRepository;
            this.subscriptionRepository = subscriptionRepository;
            this.eventRepository = eventRepository;
            this.userRepository = userRepository;
            this.templateRepository = templateRepository;
            this.certificateRepository = certificateRepository;
        }

        /// <summary>
        /// Returns a report stored in the Temp blob folder under the id; access rests on the
        /// access-ticket attribute, with no permission check in the body. The file type only picks
        /// the MIME type and the extension of the download name; it does not convert the stored
        /// content.
        /// </summary>
        [AuthorizeByAccessTicket]
        [HttpGet("{id}")]
        public async Task<IActionResult> Download(Guid id, [FromQuery] ReportFileTypes fileType = ReportFileTypes.Excel, [FromQuery] string? filename = null)
        {
            // The blob name is the Guid's default string form, so the report must have been stored
            // under that same form.
            var tempStream = await blobStorage.OpenReadAsync(BlobStorageFolders.Temp, id.ToString());

            var stream = tempStream;
            var contentType = "";
            // Despite its name this holds the whole download name: the given filename, or the
            // default base name, plus a dot, and the switch appends the extension. E.g. filename
            // null with Csv gives "Relatório.csv"; filename "june" with Pdf gives "june.pdf".
            var fileExtension = (filename ?? "Relatório") + ".";

            switch (fileType)
            {
                case ReportFileTypes.Excel:
                    // Excel downloads use the Office Open XML spreadsheet MIME type, which matches
                    // the xlsx extension.
                    contentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                    fileExtension += "xlsx";
                    break;
                case ReportFileTypes.Csv:
                    contentType = MediaTypeNames.Text.Csv;
                    fileExtension += "csv";
                    break;
                case ReportFileTypes.Pdf:
                    contentType = MediaTypeNames.Application.Pdf;
                    fileExtension += "pdf";
                    break;
                // Any value outside the three handled cases, such as a number not defined in the
                // enum, ends in an exception instead of a file.
                default:
                    throw new NotSupportedException($"Unsupported type: {fileType.GetType()}");
            }

            // Passing a download name makes the response an attachment; the FileStreamResult takes
            // the stream and disposes it after writing.
            return File(stream, contentType, fileExtension);
        }

        /// <summary>
        /// Export the selected documents the user can view
        /// </summary>
        [HttpPost("user/documents")]
        public async Task<TicketModel> GenerateUserDocumentsReportBySelection(DocumentsReportBySelectionRequest request)
        {
            // The report covers only the documents this lookup returns for the requested ids.
            var docs = await documentRepository.SelectByIdsAsync(request.Ids);

            // Each loaded document is checked for view permission, and the report is generated
            // only after this loop has run over all of them.
            foreach (var doc in docs)
                await authService.RequirePermissionAsync(User, doc, Permissions.CanViewDocument);

            var ticket = await reportService.GenerateDocumentsReportAsync(docs, request.Type);

            return ticket;
        }

        /// <summary>
        /// Export documents of the user agent by date
        /// </summary>
        [HttpPost("user/documents/date")]
        public async Task<TicketModel> GenerateUserDocumentsReportByDate(DocumentsReportByDateRequest request)
        {
            // The report is scoped to the calling user-agent's id; the date range and file type
            // travel on in the request unchanged.
            var userAgent = BusinessService.UserAgent();

            var ticket = await reportService.GenerateOrEnqueueUserDocumentsReportAsync(userAgent.Id, request);

            return ticket;
        }

        /// <summary>
        /// Queues a folders report for the caller's personal subscription; unlike the document
        /// endpoints, it returns no ticket.
        /// </summary>
        [HttpPost("user/folders")]
        public async Task GenerateFoldersDocumentsReportAsync(DocumentsReportByDateRequest request)
        {
            var user = BusinessService.UserAgent();
            // The caller's personal subscription supplies the subscription id that scopes the
            // folder report.
            var subscription = await subscriptionRepository.SelectPersonalSubscriptionByUserIdAsync(user.Id);
            await reportService.EnqueueFolderReportAsync(user.Id, subscription.Id, request);;
        }

        /// <summary>
        /// Export documents of an organization
        /// </summary>
        [HttpPost("organizations/{organizationId}/documents")]
        public async Task<TicketModel> GenerateOrganizationDocumentsReportAsync(Guid organizationId, DocumentsReportByDateRequest request)
        {
            // Permission is checked against the organization id from the route, wrapped in a
            // SubscriptionSpecifier, before any data is touched.
            await authService.RequirePermissionAsync(User, new SubscriptionSpecifier(organizationId), Permissions.CanViewAllOrganizationDocumentsAndFolders);

            var ua = BusinessService.UserAgent();

            var ticket = await reportService.GenerateOrEnqueueOrganizationDocumentsReportAsync(ua.Id, organizationId, request);

            return ticket;
        }

        [HttpPost("organizations/{organizationId}/folders")]
        public async Task GenerateOrganizationFoldersDocumentsReportAsync(Guid organizationId, DocumentsReportByDateRequest request)
        {
            // The organization folders report requires CanViewFolders, which is a different
            // permission from the one the organization documents report checks.
            await authService.RequirePermissionAsync(User, new SubscriptionSpecifier(organizationId), Permissions.CanViewFolders);
            var ua = BusinessService.UserAgent();
            // The route's organization id serves as the subscription id here, whereas the personal
            // variant uses the id of the subscription looked up for the user.
            await reportService.EnqueueFolderReportAsync(ua.Id, organizationId, request);
        }

        /// <summary>
        /// Export folder documents
        /// </summary>
        [HttpPost("folders/{folderId}")]
        public async Task<TicketModel> GenerateFolderDocumentsReport(Guid folderId, DocumentsReportByDateRequest request)
        {

            // The folder entity is loaded first because the permission check needs the folder
            // itself; the second argument is passed as false.
            var folder = await folderRepository.SelectByIdAsync(folderId, false);
            await authService.RequirePermissionAsync(User, folder, Permissions.CanViewFolders);

            // Only documents in this folder created between the request's start and end UTC dates
            // go into the report.
            var docs = await documentRepository.SelectInFolderByCreationDateAsync(folderId, request.StartDateUtc, request.EndDateUtc);

            var ticket = await reportService.GenerateDocumentsReportAsync(docs, request.Type);

            return ticket;
        }

        /// <summary>
        /// Export an invoice report.
        /// </summary>
        [HttpPost("invoices/{invoiceId}")]
        public async Task<TicketModel> GenerateInvoiceReportAsync(int invoiceId)
        {
            // The invoice is loaded first so that permission can be checked against the
            // subscription it belongs to.
            var invoice = await invoiceRepository.SelectByIdAsync(invoiceId);
            await authService.RequirePermissionAsync(User, invoice.Subscription, Permissions.CanDownloadInvoice);

            var ticket = await reportService.GenerateInvoiceReportAsync(invoice);

            return ticket;
        }

        /// <summary>
        /// Export Admin documents.
        /// Admin can see all documents and can see documents send by users.
        /// </summary>
        [HttpPost("documents/date")]
        [RequirePermission(Permissions.ReadReports, true)]
        public async Task<TicketModel> GenerateInstanceDocumentsReportByDate(DocumentsReportByDateRequest request)
        {
            // ReportType picks the data source: Documents reports on documents by creation date,
            // and any other value reports on conclusion events in the same date range.
            if (request.ReportType == ReportTypes.Documents)
            {
                var docs = await documentRepository.SelectByCreationDateAsync(request.StartDateUtc, request.EndDateUtc);

                var ticket = await reportService.GenerateDocumentsMonthlyReportAsync(docs, request.Type)
;
                
                return ticket;
            }

            // Every report type other than Documents reaches this point.
            var concludedDocs = await eventRepository.SelectByConclusionDateAsync(request.StartDateUtc, request.EndDateUtc);

            var concludedTicket = await reportService.GenerateConcludedDocumentsMonthlyReportAsync(concludedDocs, request.Type);

            return concludedTicket;
        }

        /// <summary>
        /// Export Admin subscriptions.
        /// </summary>
        [HttpPost("organizations")]
        [RequirePermission(Permissions.ReadReports, true)]
        public async Task<TicketModel> GenerateOrganizationsReport(OrganizationsReportRequest request)
        {
            // The organizations, billing-disabled and blocked endpoints each pass exactly one true
            // flag to this listing call, each in a different position.
            var subscriptions = await subscriptionRepository.ListAsync(false, false, true);

            var ticket = await reportService.GenerateOrganizationsReportAsync(subscriptions, request.Type);

            return ticket;
        }

        /// <summary>
        /// Export subscriptions with billing disabled. 
        /// </summary>
        [HttpPost("organizations/billing-disabled")]
        [RequirePermission(Permissions.ReadReports, true)]
        public async Task<TicketModel> GenerateOrganizationsWithBillingDisabledReport(OrganizationsReportRequest request)
        {
            var subscriptions = await subscriptionRepository.ListAsync(true, false, false);

            var ticket = await reportService.GenerateOrganizationBillingReportAsync(subscriptions, request.Type);

            return ticket;
        }

        /// <summary>
        /// Export Admin blocked subscriptions.
        /// </summary>
        [HttpPost("organizations/blocked")]
        [RequirePermission(Permissions.ReadReports, true)]
        public async Task<TicketModel> GenerateBlockedOrganizationsReport(OrganizationsReportRequest request)
        {
            var subscriptions = await subscriptionRepository.ListAsync(false, true, false);

            // This uses the same billing report builder as the billing-disabled endpoint; only the
            // listing flags differ.
            var ticket = await reportService.GenerateOrganizationBillingReportAsync(subscriptions, request.Type);

            return ticket;
        }

        /// <summary>
        /// This shares the organization folders method name as an overload, but it serves the
        /// invoices route and only queues a job for the caller, returning nothing.
        /// </summary>
        [HttpPost("organizations/invoices")]
        [RequirePermission(Permissions.ReadReports, true)]
        public async Task GenerateOrganizationFoldersDocumentsReportAsync(OrganizationsInvoicesReportByDateRequest request)
        {
            var user = BusinessService.UserAgent();

            await reportService.EnqueueSubscriptionsInvoicesReportJobReportAsync(user.Id, request);
        }

        [HttpPost("users")]
        [RequirePermission(Permissions.ReadReports, true)]
        public async Task<TicketModel> GenerateUsersReportAsync(UsersReportRequest request)
        {
            // Both lists start empty, so the report call always gets non-null lists even when the
            // report type fills only one of them or neither.
            var users = new List<UserReportDto>();
            var subscriptionUsers = new List<UserSubscriptionRolesDto>();
            
            // All and InstanceAdmins load admin-role users, with the flag true only for
            // InstanceAdmins. E.g. All fills both lists, InstanceAdmins fills only users, and
            // OrganizationsUsers fills only subscriptionUsers.
            if (request.ReportType == UsersReportTypes.All || request.ReportType == UsersReportTypes.InstanceAdmins)
            {
                users = await userRepository.SelectByAdminRoleAsync(request.ReportType == UsersReportTypes.InstanceAdmins);
            }
            if (request.ReportType == UsersReportTypes.All || request.ReportType == UsersReportTypes.OrganizationsUsers)
            {
                subscriptionUsers = await userRepository.SelectAllByOrganizationAsync();
            }

            var ticket = await reportService.GenerateUsersReportAsync(users, subscriptionUsers, request.FileType);

            return ticket;
        }

        [HttpPost("templates/{templateId}")]
        public async Task<TicketModel> GenerateTemplateReport(Guid templateId, DocumentsReportByDateRequest request)
        {
            // The template is loaded so that ExportDocumentsFromTemplate can be checked against
            // it; the two false arguments are passed as they stand.
            var template = await templateRepository.SelectByIdAsync(templateId, false, false);
            await authService.RequirePermissionAsync(User, template, Permissions.ExportDocumentsFromTemplate);

            // This loads the template's documents with their fields within the request's UTC date
            // range; the last argument is passed as true.
            var documents = await templateRepository.SelectDocumentsWithFieldsAsync(request.StartDateUtc, request.EndDateUtc, templateId, true);

            var ticket = await reportService.GenerateTemplateReportAsync(documents, template, request.Type);

            return ticket;
        }

        [HttpPost("events/date")]
        public async Task<TicketModel> GenerateEventsReport(EventsReportRequest request)
        {
            // RequestSubscription may be null; in that case permission is checked against
            // SubscriptionSpecifier.Root and a null subscription id goes into the event filter.
            var sub = RequestSubscription;
            await authService.RequirePermissionAsync(User, sub ?? SubscriptionSpecifier.Root, Permissions.CanViewAllOrganizationDocumentsAndFolders);
            var subscriptionId = sub?.DbSubscriptionId;
            // Events are filtered by UTC date range and search term, and by the subscription's
            // database id when one is present.
            var events = await eventRepository.SelectEventsWithFiltersAsync(request.StartDateUtc, request.EndDateUtc, request.SearchTerm, subscriptionId);
            var ticket = await reportService.GenerateEventsReportAsync(events, request.Type);

            return ticket;
        }

        [HttpPost("certificates")]
        [RequirePermission(Permissions.ReadReports, true)]
        public async Task<TicketModel> GenerateCertificatesReportAsync(CertificateReportRequest request)
        {
            // Certificates are filtered by the request's search term and certificate filter before
            // the report is built.
            var certificates = await certificateRepository.ListAsync(request.SearchTerm, request.CertificateFilter);
            var ticket = await reportService.CertificateReportAsync(certificates, request.Type);

            return ticket;
        }

        [HttpPost("terms-of-use")]
        [RequirePermission(Permissions.ReadReports, true)]
        public async Task<TicketModel> GenerateTermsOfUseReportAsync(TermsOfUseReportRequest request)
        {
            // The caller's id, file type and terms-of-use version id go to ReportService, and its
            // ticket is returned directly.
            var userAgent = BusinessService.UserAgent();
            return await reportService.GenerateOrEnqueueTermsOfUseReportAsync(userAgent.Id, request.Type, request.TermsOfUseVersionId);
        }
    }
}
