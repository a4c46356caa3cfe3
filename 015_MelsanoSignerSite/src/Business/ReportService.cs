/*
 * Builds downloadable report files (Excel, CSV and, for document listings, PDF) from documents,
 * invoices, organizations, users, templates, events, certificates and signed terms of use. Most
 * public methods reject empty input or an unsupported file type, map entities or DTOs to flat row
 * models, and pass them to generateReportAsync. That method opens a write stream on a new blob in
 * the Temp folder and returns a TicketModel whose download link carries the same Guid. Column
 * headers come from row-model property names, localized through a header prefix with identifier
 * placeholders filled in. Document and terms-of-use requests above SyncReportMaxRecords are queued
 * as background jobs instead, and the caller gets a TicketModel with nothing set.
 */
using System.Text;
using CsvHelper;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Reports;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Classes.Pdfs;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Jobs.Reports;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Services.IdentifierHandlers;
using Melsano.Signer.Site.Services.Reports;
using Melsano.Signer.Site.Services.Reports.Models;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using OfficeOpenXml;
using OfficeOpenXml.Style;

namespace Melsano.Signer.Site.Business
{
    /// <summary>
    /// Holds no per-report state besides its injected dependencies; each generated file gets its
    /// own Guid, so separate calls never write to the same blob.
    /// </summary>
    public class ReportService
    {
        #region Constants

        /// <summary>
        /// Upper bound for building a report inside the request: the GenerateOrEnqueue methods
        /// build inline at up to 1000 matching rows and queue a job from 1001 on.
        /// </summary>
        public const int SyncReportMaxRecords = 1000;

        /// <summary>
        /// Header prefixes are put in front of a row-model property name to form a localizer key,
        /// e.g. DocumentHeader + Id gives DocumentHeaderId; when no resource exists for that key
        /// the raw property name stays as the header.
        /// </summary>
        private const string DocumentHeaderLocalizerPrefix = "DocumentHeader";
        private const string UserHeaderLocalizerPrefix = "UserHeader";
        private const string InvoiceHeaderLocalizerPrefix = "InvoiceHeader";
        private const string TemplateHeaderLocalizerPrefix = "TemplateHeader";
        private const string EventHeaderLocalizerPrefix = "EventHeader";
        private const string CertificateHeaderLocalizerPrefix = "CertificateHeader";
        /// <summary>
        /// Placeholders that may appear inside localized header texts; they are replaced with the
        /// identifier handler's names, or with the MultipleIdentifiers text when several
        /// identifiers per user are enabled.
        /// </summary>
        private const string IdentifierNameParam = "{IdentifierName}";
        private const string CompanyIdentifierNameParam = "{CompanyIdentifierName}";
        /// <summary>
        /// Passed to the ReportHelper getters in addDocumentInformations as their empty-field
        /// value.
        /// </summary>
        private const string PdfEmptyFieldValue = "--";
        #endregion

        #region fields

        private readonly BlobStorage blobStorage;
        private readonly IStringLocalizer<ReportService> reportServiceLocalizer;
        private readonly IAccessTicketProvider accessTicketProvider;
        private readonly ExceptionBuilder exception;
        private readonly TransactionRepository transactionRepository;
        private readonly InvoiceService invoiceService;
        private readonly IdentifierHandlerProvider identifierHandlerProvider;
        /// <summary>
        /// Kept as IOptions and read through Value on each billing report call, while
        /// identifierScopeConfig is unwrapped once in the constructor.
        /// </summary>
        private readonly IOptions<BillingConfig> billingConfig;
        private readonly AppDbContext dbContext;
        private readonly IJobScheduler jobScheduler;
        private readonly ReportConverter reportConverter;
        private readonly ReportHelper reportHelper;
        private readonly IdentifierScopeConfig identifierScopeConfig;
        private readonly DocumentRepository documentRepository;
        private readonly SocialNameFormatter socialNameFormatter;

        #endregion

        #region constructor

        public ReportService(BlobStorage blobStorage, IStringLocalizer<ReportService> reportServiceLocalizer,
            IAccessTicketProvider accessTicketProvider, ExceptionBuilder exception,
            TransactionRepository transactionRepository, InvoiceService invoiceService,
            IdentifierHandlerProvider identifierHandlerProvider, IOptions<BillingConfig> billingConfig,
            AppDbContext dbContext, IJobScheduler jobScheduler, ReportConverter reportConverter,
            ReportHelper reportHelper, IOptions<IdentifierScopeConfig> identifierScopeConfig,
            DocumentRepository documentRepository, SocialNameFormatter socialNameFormatter)
        {
            this.blobStorage = blobStorage;
            this.reportServiceLocalizer = reportServiceLocalizer;
            this.accessTicketProvider = accessTicketProvider;
            this.exception = exception;
            this.transactionRepository = transactionRepository;
            this.invoiceService = invoiceService;
            this.identifierHandlerProvider = identifierHandlerProvider;
            this.billingConfig = billingConfig;
            this.dbContext = dbContext;
            this.jobScheduler = jobScheduler;
            this.reportConverter = reportConverter;
            this.reportHelper = reportHelper;
            this.identifierScopeConfig = identifierScopeConfig.Value;
            this.documentRepository = documentRepository;
            this.socialNameFormatter = socialNameFormatter;
        }

        #endregion

        #region private methods

        /// <summary>
        /// Builds the download URL for a stored report: the path carries the blob's Guid and the
        /// query carries fileType plus, if given, the file name, e.g. id X with Csv and name R
        /// gives /api/reports/X?fileType=Csv&amp;filename=R before the ticket provider wraps it.
        /// </summary>
        private string generateDownloadTicket(Guid id, ReportFileTypes fileType, string? filename = null)
        {
            var queryParameters = new Dictionary<string, string>
            {
                { "fileType", fileType.ToString() }
            };
            // A null filename leaves the parameter out entirely rather than sending an empty
            // value.
            if (filename != null)
            {
                queryParameters["filename"] = filename;
            }
            // The ticket provider turns the path and the encoded query into the link handed back
            // to the client.
            return accessTicketProvider.GetDownloadLink($"/api/reports/{id}",
                QueryString.Create(queryParameters)
            );
        }

        #endregion

        #region public methods

        /// <summary>
        /// Only checks that the subscription has at least one document created in the period, with
        /// both bounds inclusive, and queues the folder report job; nothing is built here and no
        /// ticket is returned.
        /// </summary>
        public async Task EnqueueFolderReportAsync(Guid userId, Guid subscriptionId, DocumentsReportByDateRequest request)
        {
            var hasDocumentes = await dbContext.Documents
                .AnyAsync(d => d.SubscriptionId == subscriptionId && d.CreationDateUtc >= request.StartDateUtc
                                                                  && d.CreationDateUtc <= request.EndDateUtc);

            // Throwing before enqueueing means a folder job is scheduled only when the period
            // actually has documents.
            if (!hasDocumentes)
            {
                throw exception.Api(ErrorCodes.NoDocumentsFoundInTheSelectedPeriod);
            }

            jobScheduler.Enqueue<IFolderReportJob>(
                job => job.RunAsync(userId, subscriptionId, request.StartDateUtc, request.EndDateUtc, request.Type, null)
            );
        }

        /// <summary>
        /// Uses a full CountAsync (not capped like the documents path) to choose between building
        /// inline and queueing ITermsOfUseReportJob; a null versionId is handed to FilterByVersion
        /// unchanged.
        /// </summary>
        public async Task<TicketModel> GenerateOrEnqueueTermsOfUseReportAsync(Guid userId, ReportFileTypes fileType, int? versionId = null)
        {
            var baseQuery = SignedTermsOfUseReportQueries.FilterByVersion(dbContext.SignedTermsOfUse.AsQueryable(), versionId);
            var documentCount = await baseQuery.CountAsync();
            if (documentCount <= SyncReportMaxRecords)
            {
                // Zero rows fall inside the sync branch, so an empty selection throws instead of
                // queueing a job.
                if (documentCount == 0)
                {
                    throw exception.Api(ErrorCodes.NoDocumentsFoundInTheSelectedPeriod);
                }
                // Rows are loaded untracked together with their User and ordered by creation date,
                // so the file lists signatures chronologically.
                var signedTermsOfUse = await baseQuery
                    .AsNoTracking()
                    .Include(st => st.User)
                    .OrderBy(st => st.CreationDateUtc)
                    .ToListAsync();
                var identifierHandler = identifierHandlerProvider.GetHandler();
                // One identifier handler is shared by every row conversion; Select is lazy, so the
                // conversion runs while generateReportAsync enumerates the rows.
                var reportModels = signedTermsOfUse.Select(st => SignedTermsOfUseReportQueries.ToReportRow(st, identifierHandler, reportServiceLocalizer, socialNameFormatter));
                var ticket = await generateReportAsync(reportModels, fileType, "TermsOfUseHeader");

                return ticket;
            }
            else
            {
                jobScheduler.Enqueue<ITermsOfUseReportJob>(
                    job => job.RunAsync(userId, fileType, versionId, null)
                );
            }
            // Reached only after queueing: the caller gets a TicketModel with no properties set,
            // and the file will come from the job.
            return new TicketModel();
        }

        /// <summary>
        /// Applies the account-type filter, then requires at least one invoice for the requested
        /// year and month before queueing; report types other than the two handled leave the query
        /// unfiltered.
        /// </summary>
        public async Task EnqueueSubscriptionsInvoicesReportJobReportAsync(Guid userId, OrganizationsInvoicesReportByDateRequest request)
        {
            var invoiceQuery = dbContext.Invoices.AsQueryable();
            // PersonalAccountOnly keeps invoices whose subscription has an owner; OrganizationOnly
            // keeps those whose subscription has none.
            if(request.ReportType == OrganizationsInvoicesReportTypes.PersonalAccountOnly)
            {
                invoiceQuery = invoiceQuery.Where(i => i.Subscription.OwnerId.HasValue);
            }
            else if (request.ReportType == OrganizationsInvoicesReportTypes.OrganizationOnly)
            {
                invoiceQuery = invoiceQuery.Where(i => !i.Subscription.OwnerId.HasValue);
            }

            var hasInvoices = await invoiceQuery.AnyAsync(d => d.Year == request.Year && d.Month == request.Month);

            if (!hasInvoices)
            {
                throw exception.Api(ErrorCodes.NoDocumentsFoundInTheSelectedPeriod);
            }

            jobScheduler.Enqueue<ISubscriptionsInvoicesReportJob>(
                job => job.RunAsync(userId, request.Month, request.Year, request.ReportType, request.FileType, null)
            );
        }

        /// <summary>
        /// The end date is exclusive here, and a document belongs to the user when a DocumentUsers
        /// row links the two.
        /// </summary>
        public Task<TicketModel> GenerateOrEnqueueUserDocumentsReportAsync(Guid userId, DocumentsReportByDateRequest request)
        {
            var documentsQuery = dbContext.Documents.Where(
                d => d.CreationDateUtc >= request.StartDateUtc
                     && d.CreationDateUtc < request.EndDateUtc
                     && dbContext.DocumentUsers.Any(du => du.DocumentId == d.Id && du.UserId == userId)
                );
            // Hands four parts to the shared helper: the count query, a loader for the inline
            // case, the generator for the user column set, and the job to queue when the count is
            // too high.
            return generateOrEnqueueDocumentsReportAsync(request, documentsQuery,
                    () => documentRepository.SelectByCreationDateAsync(request.StartDateUtc, request.EndDateUtc, userId),
                    GenerateDocumentsReportAsync,
                    () => jobScheduler.Enqueue<IUserDocumentsReportJob>(
                    job => job.RunAsync(userId, request.StartDateUtc, request.EndDateUtc, request.Type, null)
                    )
                );
        }

        /// <summary>
        /// IgnoreQueryFilters lifts the EF Core global query filters for the count, matching
        /// includeDeleted: true passed to the loader.
        /// </summary>
        public Task<TicketModel> GenerateOrEnqueueOrganizationDocumentsReportAsync(Guid userId, Guid organizationId, DocumentsReportByDateRequest request)
        {
            var documentsQuery = dbContext.Documents
                .IgnoreQueryFilters()
                .Where(
                    d => d.SubscriptionId == organizationId
                         && d.CreationDateUtc >= request.StartDateUtc
                         && d.CreationDateUtc < request.EndDateUtc
                );
            return generateOrEnqueueDocumentsReportAsync(request, documentsQuery, 
                () => documentRepository.SelectByCreationDateAsync(request.StartDateUtc, request.EndDateUtc, organizationId: organizationId, includeDeleted: true), 
                GenerateOrganizationDocumentsReportAsync,
                () => jobScheduler.Enqueue<IOrganizationDocumentsReportJob>(
                    job => job.RunAsync(userId, organizationId, request.StartDateUtc, request.EndDateUtc, request.Type, null)
                )
            );
        }

        /// <summary>
        /// Shared by the user and organization document reports: counts, then either loads and
        /// builds inline or queues the given job.
        /// </summary>
        private async Task<TicketModel> generateOrEnqueueDocumentsReportAsync(
            DocumentsReportByDateRequest request,
            IQueryable<Document> documentsQuery,
            Func<Task<List<Document>>> loadDocuments,
            Func<List<Document>, ReportFileTypes, Task<TicketModel>> generateSync,
            Action enqueue
            )
        {
            // Take(1001) caps the count at one row past the limit. Example: 3 matching rows count
            // as 3 and are built inline; 5000 rows count as 1001 and go to the queue branch.
            var documentsCount = await documentsQuery.Take(SyncReportMaxRecords + 1).CountAsync();
            if (documentsCount <= SyncReportMaxRecords)
            {
                // Zero throws NoDocumentsFoundInTheSelectedPeriod before any load.
                if (documentsCount == 0)
                {
                    throw exception.Api(ErrorCodes.NoDocumentsFoundInTheSelectedPeriod);
                }
                // Documents come from the delegate rather than from documentsQuery, so the loader
                // decides what is included with each document.
                var documents = await loadDocuments();
                return await generateSync(documents, request.Type);
            }
            else
            {
                // PDF is only produced inline; an oversized PDF request is rejected with
                // CantGenerateSyncPdfReport instead of being queued.
                if (request.Type == ReportFileTypes.Pdf)
                {
                    throw exception.Api(ErrorCodes.CantGenerateSyncPdfReport, null);
                }
                enqueue();
            }
            // After enqueueing, the empty ticket tells the caller that the file will come from the
            // job.
            return new TicketModel();
        }

        /// <summary>
        /// Builds the user documents report: PDF goes to the PDF builder without organization
        /// fields, other types are converted with ToUserDocumentsRowModel and written under the
        /// DocumentHeader prefix.
        /// </summary>
        public async Task<TicketModel> GenerateDocumentsReportAsync(List<Document> docs, ReportFileTypes fileType)
        {
            if (!docs.Any())
            {
                throw exception.Api(ErrorCodes.NoDocumentsFoundInTheSelectedPeriod);
            }

            if (fileType == ReportFileTypes.Pdf)
            {
                return await generateDocumentsPdfReportAsync(docs, false);
            }

            var identifierHandler = identifierHandlerProvider.GetHandler();
            var reportData = docs.Select(d => reportConverter.ToUserDocumentsRowModel(d, identifierHandler));

            return await generateReportAsync(reportData, fileType, DocumentHeaderLocalizerPrefix);
        }

        /// <summary>
        /// Same flow as GenerateDocumentsReportAsync but with the organization row model and the
        /// organization PDF layout, which adds IsDeleted, FileSize and IsEnvelope.
        /// </summary>
        public async Task<TicketModel> GenerateOrganizationDocumentsReportAsync(List<Document> docs, ReportFileTypes fileType)
        {
            if (!docs.Any())
            {
                throw exception.Api(ErrorCodes.NoDocumentsFoundInTheSelectedPeriod);
            }

            if (fileType == ReportFileTypes.Pdf)
            {
                return await generateDocumentsPdfReportAsync(docs, true);
            }

            var identifierHandler = identifierHandlerProvider.GetHandler();
            var reportData = docs.Select(d => reportConverter.ToOrganizationDocumentsRowModel(d, identifierHandler));

            return await generateReportAsync(reportData, fileType, DocumentHeaderLocalizerPrefix);
        }

        /// <summary>
        /// Monthly variant built with the instance row model; PDF is refused here with
        /// UnsupportedReportFileType.
        /// </summary>
        public async Task<TicketModel> GenerateDocumentsMonthlyReportAsync(List<Document> docs, ReportFileTypes fileType)
        {
            if (!docs.Any())
            {
                throw exception.Api(ErrorCodes.NoDocumentsFoundInTheSelectedPeriod);
            }
            var identifierHandler = identifierHandlerProvider.GetHandler();
            if (fileType == ReportFileTypes.Pdf)
            {
                throw exception.Api(ErrorCodes.UnsupportedReportFileType, new { fileType });
            }

            var reportConvert = docs.Select(d => reportConverter.ToInstanceDocumentsRowModel(d, identifierHandler));
            return await generateReportAsync(reportConvert, fileType, DocumentHeaderLocalizerPrefix);
        }

        /// <summary>
        /// Rows are ordered by ConclusionDate before conversion, whatever the order of the list
        /// passed in.
        /// </summary>
        public async Task<TicketModel> GenerateConcludedDocumentsMonthlyReportAsync(List<ConcludedDocumentEventDto> docEvents, ReportFileTypes fileType)
        {
            if (!docEvents.Any())
            {
                throw exception.Api(ErrorCodes.NoDocumentsFoundInTheSelectedPeriod);
            }
            if (fileType == ReportFileTypes.Pdf)
            {
                throw exception.Api(ErrorCodes.UnsupportedReportFileType, new { fileType });
            }

            var identifierHandler = identifierHandlerProvider.GetHandler();
            var reportModels = docEvents.OrderBy(m => m.ConclusionDate)
                .Select(de => reportConverter.ToInstanceConcludedDocumentsRowModel(de, identifierHandler));

            return await generateReportAsync(reportModels, fileType, DocumentHeaderLocalizerPrefix);
        }

        /// <summary>
        /// Builds the invoice workbook fully in memory and stores it with PutAsync, unlike the
        /// other reports, which write to an open blob stream. Sheets: a totals summary, the
        /// transactions, and a charges sheet only when charges exist.
        /// </summary>
        public async Task<TicketModel> GenerateInvoiceReportAsync(Invoice invoice)
        {
            // The same Guid names the blob and goes into the download link.
            var reportId = Guid.NewGuid();
            var transactions = await transactionRepository.SelectByInvoiceIdAsync(invoice.Id);
            var totals = await invoiceService.GetInvoiceTotalsAsync(invoice);
            var identifierHandler = identifierHandlerProvider.GetHandler();
            var invoiceSummary = await invoiceService.GetCompleteSummaryAsync(invoice);

            using (var ep = new ExcelPackage())
            {
                var summary = ep.Workbook.Worksheets.Add(reportServiceLocalizer["Summary"]);
                // Each total's type becomes the localized TransactionType<value> text.
                var invoiceSummaryModel = totals.ConvertAll(t => new InvoiceTotalRowModel
                {
                    Type = reportServiceLocalizer[$"TransactionType{t.TransactionType}"],
                    TransactionTotal = t.Total,
                    Value = t.Value
                });
                // Passing true prints a header row of property names (Type, TransactionTotal,
                // Value), which formatWorkSheet then localizes with the InvoiceHeader prefix.
                summary.Cells.LoadFromCollection(invoiceSummaryModel, true);
                formatWorkSheet(summary, InvoiceHeaderLocalizerPrefix, identifierHandler);

                if (invoice.Status == InvoiceStatus.Open)
                {
                    //Adiciona Mensagem de Aviso.
                    var mayChangeCell = summary.Cells[2, 5];
                    mayChangeCell.Value = reportServiceLocalizer["InvoiceMayChangeWarning"];
                    mayChangeCell.Style.Font.Color.SetColor(System.Drawing.Color.Red);
                    // Wrapping is turned off for this cell only, after formatWorkSheet enabled it
                    // sheet-wide, and the columns are refitted so they account for the new text.
                    mayChangeCell.Style.WrapText = false;
                    ExcelHelper.AutoFitColumns(summary);
                }

                var transactionsWorkSheet = ep.Workbook.Worksheets.Add(reportServiceLocalizer["Transactions"]);
                // DocumentCreatedBy stays null when the transaction has no document or the
                // document has no creator, which leaves the cell blank.
                var transactionsModel = transactions.ConvertAll(t => new InvoiceTransactionRowModel
                {
                    Id = t.Id,
                    Date = identifierHandler.FormatDate(t.Date),
                    Type = reportServiceLocalizer[$"TransactionType{t.Type}"],
                    DocumentId = t.DocumentId.ToString(),
                    DocumentCreatedBy = t.Document?.CreatedBy?.Name
                });
                transactionsWorkSheet.Cells.LoadFromCollection(transactionsModel, true);
                formatWorkSheet(transactionsWorkSheet, InvoiceHeaderLocalizerPrefix, identifierHandler);

                if (invoiceSummary.Charges.Count > 0)
                {
                    var chargesSheet = ep.Workbook.Worksheets.Add(reportServiceLocalizer["Charges"]);
                    // Feature charges show their entity name; every other charge type shows the
                    // localized ChargesAdditionalCharge text.
                    var chargesModel = invoiceSummary.Charges.ConvertAll(c => new InvoiceChargeRowModel
                    {
                        Date = identifierHandler.FormatDate(c.Date),
                        EntityName = c.Type == ChargeTypes.ChargingFeature
                            ? c.EntityName
                            : reportServiceLocalizer["ChargesAdditionalCharge"],
                        Value = c.Value
                    });
                    chargesSheet.Cells.LoadFromCollection(chargesModel, true);
                    formatWorkSheet(chargesSheet, InvoiceHeaderLocalizerPrefix, identifierHandler);
                }

                // GetAsByteArray serializes the whole package, and the upload runs inside the
                // using block while the package is still alive.
                await blobStorage.PutAsync(BlobStorageFolders.Temp, reportId.ToString(), ep.GetAsByteArray());
            }

            // The month is not zero-padded, so month 3 is written as 3 after the year and a dash.
            var reportFilename = $"{reportServiceLocalizer["InvoiceReport"]} {invoice.Year}-{invoice.Month}";
            return new TicketModel
            {
                Location = generateDownloadTicket(reportId, ReportFileTypes.Excel, reportFilename)
            };
        }

        /// <summary>
        /// Shared path for organization listings: empty lists throw, PDF is refused, then each
        /// subscription is mapped by the given function with one shared identifier handler and
        /// written under headerPrefix with the localized Report file name.
        /// </summary>
        private async Task<TicketModel> generateOrganizationReportAsync<T>(List<Subscription> organizations,
            ReportFileTypes fileType, Func<Subscription, IIdentifierHandler, T> convertFunction, string headerPrefix)
        {
            if (!organizations.Any())
            {
                throw exception.Api(ErrorCodes.NoDocumentsFoundInTheSelectedPeriod);
            }
            
            if (fileType == ReportFileTypes.Pdf)
            {
                throw exception.Api(ErrorCodes.UnsupportedReportFileType, new {fileType});
            }
            
            var identifierHandler = identifierHandlerProvider.GetHandler();

            var reportData = organizations.Select(s => convertFunction(s, identifierHandler));
            return await generateReportAsync(reportData, fileType, headerPrefix,
                reportServiceLocalizer["Report"]);
        }

        /// <summary>
        /// Personal accounts (OwnerId set) show the owner's name, so Owner must be loaded on those
        /// subscriptions; organizations show their own name.
        /// </summary>
        public async Task<TicketModel> GenerateOrganizationsReportAsync(List<Subscription> organizations, ReportFileTypes fileType)
        {
            return await generateOrganizationReportAsync(
                organizations,
                fileType,
                (s, identifierHandler) => new OrganizationRowModel
                {
                    Id = s.Id.ToString(),
                    Name = s.OwnerId.HasValue ? s.Owner.Name : s.Name,
                    Identifier = identifierHandler.FormatCompanyIdentifier(s.Identifier),
                    CreationDate = identifierHandler.FormatDate(s.CreationDate),
                    UpdateDate = identifierHandler.FormatDate(s.UpdateDate)
                },
                "OrganizationHeader"
            );
        }

        /// <summary>
        /// Checks the billing switch first, so a disabled billing setting throws BillingDisabled
        /// even for an empty list.
        /// </summary>
        public async Task<TicketModel> GenerateOrganizationBillingReportAsync(List<Subscription> organizations, ReportFileTypes fileType)
        {
            if (!billingConfig.Value.Enabled)
            {
                throw exception.Api(ErrorCodes.BillingDisabled);
            }

            // Booleans go through reportHelper.FormatBoolean, and a missing trial date becomes an
            // empty cell.
            return await generateOrganizationReportAsync(
                organizations,
                fileType,
                (s, identifierHandler) => new OrganizationBillingRowModel
                {
                    Id = s.Id.ToString(),
                    Name = s.OwnerId.HasValue ? s.Owner.Name : s.Name,
                    Identifier = identifierHandler.FormatCompanyIdentifier(s.Identifier),
                    IsPersonalAccount = reportHelper.FormatBoolean(s.OwnerId.HasValue),
                    IsBlocked = reportHelper.FormatBoolean(s.IsBlocked),
                    IsBillingDisabled = reportHelper.FormatBoolean(s.IsBillingDisabled),
                    CreationDate = identifierHandler.FormatDate(s.CreationDate),
                    TrialDate = !s.TrialUntilDate.HasValue ? string.Empty : identifierHandler.FormatDate(s.TrialUntilDate.Value)
                },
                "OrganizationBillingHeader"
            );
        }

        /// <summary>
        /// Merges instance users and subscription memberships into one list of rows; a person
        /// appears once per entry in either list, and instance rows leave the subscription columns
        /// empty. It throws only when both lists are empty.
        /// </summary>
        public async Task<TicketModel> GenerateUsersReportAsync(List<UserReportDto> users, List<UserSubscriptionRolesDto> subscriptionUsers,
            ReportFileTypes fileType)
        {
            if (!users.Any() && !subscriptionUsers.Any())
            {
                throw exception.Api(ErrorCodes.NoDocumentsFoundInTheSelectedPeriod);
            }
            if(fileType == ReportFileTypes.Pdf)
            {
                throw exception.Api(ErrorCodes.UnsupportedReportFileType, new { fileType });
            }

            // Instance users take their roles from RootRoles; subscription users take theirs from
            // Roles for that subscription.
            var reportData = users.Select(u => new InstanceUserRolesRowModel
            {
                UserId = u.Id.ToString(),
                UserName = u.Name,
                Identifier = formatUserIdentifier(u),
                Email = u.EmailAddress,
                Phone = u.Phone,
                SubscriptionName = string.Empty,
                SubscriptionId = string.Empty,
                Roles = formatUserRoles(u.RootRoles)
            }).ToList();
            
            reportData.AddRange(subscriptionUsers.Select(ur => new InstanceUserRolesRowModel
            {
                UserId = ur.Id.ToString(),
                UserName = ur.Name,
                Identifier = formatUserIdentifier(ur),
                Email = ur.EmailAddress,
                Phone = ur.Phone,
                SubscriptionName = ur.SubscriptionName,
                SubscriptionId = ur.SubscriptionId.ToString(),
                Roles = formatUserRoles(ur.Roles)
            }));
            
            // Sorts only on UserName; LINQ OrderBy is stable, so rows with equal names keep their
            // merge order, with instance rows first.
            return await generateReportAsync(reportData.OrderBy(u => u.UserName), fileType,
                UserHeaderLocalizerPrefix, reportServiceLocalizer["UserReport"]);
        }

        /// <summary>
        /// Formata os papéis do usuário, independente de serem papéis da instância ou da organização.
        /// </summary>
        /// <param name="rolesList">A lista dos papéis a serem formatados.</param>
        /// <returns>Os papéis do usuário, formatados.</returns>
        private string formatUserRoles<T>(IEnumerable<T> rolesList) where T : Enum
        {
            // Each enum value X is looked up as UserRoleX and the localized texts are joined with
            // a comma and a space; an empty list gives an empty string.
            var strBuilder = new StringBuilder();
            strBuilder.AppendJoin(", ", rolesList.Select(r => reportServiceLocalizer[$"UserRole{r}"]));
            return strBuilder.ToString();
        }

        /// <summary>
        /// Formata o identificador do usuário.
        /// </summary>
        /// <param name="user">Um usuário da instância ou um usuário de uma organização.</param>
        /// <returns>O identificador do usuário, formatado: tipo e valor</returns>
        private string formatUserIdentifier(IUserDto user)
        {
            // With a single identifier per user, the stored Identifier is returned as it is,
            // without handler formatting.
            if (!identifierScopeConfig.EnableMultipleIdentifiersPerUser)
                return user.Identifier!;

            // Otherwise each identifier is formatted by the handler for its own type and prefixed
            // by that handler's alias, e.g. two identifiers give "(A1) v1, (A2) v2".
            return string.Join(", ", user.Identifiers
                .Select(i =>
                {
                    var handler = identifierHandlerProvider.GetHandlerOfType(i.Type);
                    return $"({handler.Alias}) {handler.Format(i.Value)}";
                }));
        }

        /// <summary>
        /// Builds a report with four fixed columns plus one column per template field, writing
        /// cells itself instead of using generateReportAsync, since the field columns are not
        /// properties of a row type.
        /// </summary>
        public async Task<TicketModel> GenerateTemplateReportAsync(List<DocumentTemplateReportDto> documents, Template template, ReportFileTypes fileType)
        {
            if (!documents.Any())
            {
                throw exception.Api(ErrorCodes.NoDocumentsFoundInTheSelectedPeriod);
            }
            if (fileType == ReportFileTypes.Pdf)
            {
                throw exception.Api(ErrorCodes.UnsupportedReportFileType, new { fileType });
            }
            // The blob stream and ticket are opened before any row is built; the file name is the
            // localized TemplateReport text followed by the template name.
            var (ticket, stream) = await generateReportWriteStreamAsync(fileType, $"{reportServiceLocalizer["TemplateReport"]} {template.Name}");
            
            var identifierHandler = identifierHandlerProvider.GetHandler();
            
            // Field columns follow the template's field definitions sorted by Name; Key is kept so
            // document values can be matched to them.
            var distinctFields = template.TemplateFields
                .Select(f => new {f.Key, f.Name})
                .OrderBy(f => f.Name)
                .ToList();
            
            foreach (var doc in documents)
            {
                // Each document's values are lined up to distinctFields by Key, with an empty
                // string where the document lacks a field, so every row has exactly
                // distinctFields.Count values. Example: fields Age and City, and a document
                // holding only City, give an empty string and then the city value.
                var docDictFields = doc.Fields.ToSafeDictionary(f => f.Key);
                doc.Values = new List<string>();
                foreach (var field in distinctFields)
                {
                    doc.Values.Add(docDictFields.ContainsKey(field.Key) ? docDictFields[field.Key].Value : string.Empty);
                }

                // Fields is cleared once its values are copied into Values, the only list read
                // below.
                doc.Fields = null;
            }
            
            // Header names are the four TemplateReportRow property names, then the template field
            // names in the same order as Values.
            var columnNames = typeof(TemplateReportRow)
                .GetProperties()
                .Select(p => p.Name)
                .Concat(distinctFields.Select(f => f.Name))
                .ToList();
            
            if (fileType == ReportFileTypes.Excel)
            {
                using (var ep = new ExcelPackage())
                {
                    var worksheet = ep.Workbook.Worksheets.Add(reportServiceLocalizer["Report"]);

                    // r runs from 0 to documents.Count inclusive: r 0 writes the header to Excel
                    // row 1, and r k writes documents[k-1] to row k+1, so two documents fill rows
                    // 1 to 3.
                    for (var r = 0; r <= documents.Count; r++)
                    {
                        var excelRowNum = r + 1;
                        if (r == 0) //Coloca o Header
                        {
                            for (var c = 0; c < columnNames.Count; c++)
                            {
                                worksheet.Cells[excelRowNum, c + 1].Value = columnNames[c];
                            }
                        }
                        else
                        {
                            var doc = documents[r - 1];
                            // The four fixed cells are written in the order Id, Name,
                            // CreationDate, IsDeleted, matching the header; afterwards c is 5, so
                            // field value vc lands in column 5 + vc.
                            var c = 1;
                            worksheet.Cells[excelRowNum, c++].Value = doc.Id.ToString();
                            worksheet.Cells[excelRowNum, c++].Value = doc.Name;
                            worksheet.Cells[excelRowNum, c++].Value =
                                identifierHandler.FormatDate(doc.CreationDate);
                            worksheet.Cells[excelRowNum, c++].Value = reportHelper.FormatBoolean(doc.IsDeleted);
                            for (var vc = 0; vc < distinctFields.Count; vc++)
                            {
                                worksheet.Cells[excelRowNum, vc + c].Value = doc.Values[vc];
                            }
                        }
                    }
                    // formatWorkSheet localizes only headers that have a TemplateHeader resource;
                    // field names without one stay as written.
                    formatWorkSheet(worksheet, TemplateHeaderLocalizerPrefix, identifierHandler);

                    // The package is saved into the blob stream, which is closed further down.
                    ep.SaveAs(stream);
                }
            }
            else
            {
                // The CSV writer emits the separator hint and the localized header itself; each
                // document then writes the same fixed fields followed by its Values.
                using (var csvWriter = getCsvWriter(columnNames, TemplateHeaderLocalizerPrefix, stream))
                {
                    foreach (var doc in documents)
                    {
                        csvWriter.WriteField(doc.Id);
                        csvWriter.WriteField(doc.Name);
                        csvWriter.WriteField(identifierHandler.FormatDate(doc.CreationDate));
                        csvWriter.WriteField(reportHelper.FormatBoolean(doc.IsDeleted));
                        foreach (var docValue in doc.Values)
                        {
                            csvWriter.WriteField(docValue);
                        }
                        csvWriter.NextRecord();
                    }
                }
            }
            
            // Closes the blob write stream on both branches; the Excel branch disposes only the
            // package.
            stream.Close();
            return ticket;

        }

        /// <summary>
        /// Event dates use the explicit format dd/MM/yyyy HH:mm:ss, keeping seconds; enum fields
        /// are written by their ToString names.
        /// </summary>
        public async Task<TicketModel> GenerateEventsReportAsync(IEnumerable<EventDto> events, ReportFileTypes fileType)
        {
            // events is an IEnumerable, enumerated here by Any and again when the rows are
            // written.
            if (!events.Any())
            {
                throw exception.Api(ErrorCodes.NoDocumentsFoundInTheSelectedPeriod);
            }
            if (fileType == ReportFileTypes.Pdf)
            {
                throw exception.Api(ErrorCodes.UnsupportedReportFileType, new { fileType });
            }
            var identifierHandler = identifierHandlerProvider.GetHandler();

            var reportData = events.Select((ev) => new EventsReportRow
            {
                Id = ev.Id.ToString(),
                Date = identifierHandler.FormatDate(ev.Date, "dd/MM/yyyy HH:mm:ss"),
                Operation = ev.Type.ToString(),
                EntityId = ev.EntityId.ToString(),
                EntityType = ev.EntityType.ToString(),
                AgentId = ev.AgentId.ToString(),
                AgentName = ev.AgentName,
                SubscriptionId = ev.SubscriptionId.ToString(),
                SubscriptionName = ev.SubscriptionName,
                Details = ev.Details
            });
            
            return await generateReportAsync(reportData, fileType, EventHeaderLocalizerPrefix, reportServiceLocalizer["EventsReport"]);
        }


        
        /// <summary>
        /// Certificate rows: a missing LastUsedDate becomes an empty cell, and the holder
        /// identifier is formatted by formatCertificateIdentifier.
        /// </summary>
        public async Task<TicketModel> CertificateReportAsync(IEnumerable<CertificateDto> certificates, ReportFileTypes fileType)
        {
            if (!certificates.Any())
            {
                throw exception.Api(ErrorCodes.NoDocumentsFoundInTheSelectedPeriod);
            }
            if (fileType == ReportFileTypes.Pdf)
            {
                throw exception.Api(ErrorCodes.UnsupportedReportFileType, new { fileType });
            }

            var identifierHandler = identifierHandlerProvider.GetHandler();
            
            var reportData = certificates.Select(c => new CertificatesReportRow
            {
                Id = c.Id.ToString(),
                HolderName = c.HolderName,
                HolderIdentifier = formatCertificateIdentifier(c),
                CertificateAuthority = c.CertificateAuthority,
                ValidityStartDate = identifierHandler.FormatDate(c.ValidityStartDate),
                ValidityEndDate = identifierHandler.FormatDate(c.ValidityEndDate),
                LastUsedDate = !c.LastUsedDate.HasValue ? string.Empty : identifierHandler.FormatDate(c.LastUsedDate.Value),
                TotalUses = c.TotalUses.ToString()
            });
            
            return await generateReportAsync(reportData, fileType, CertificateHeaderLocalizerPrefix,
                reportServiceLocalizer["CertificatesReport"]);
        }

        /// <summary>
        /// Formats certificate holder identifier
        /// </summary>
        /// <param name="certificate">Certificate which holder needs to be formatted</param>
        /// <returns>Prefixed formatted value</returns>
        private string formatCertificateIdentifier(CertificateDto certificate)
        {
            // The default handler is used when multiple identifiers are disabled or the
            // certificate has no identifier type; no alias prefix is added in that case.
            if (!identifierScopeConfig.EnableMultipleIdentifiersPerUser || !certificate.IdentifierType.HasValue)
                return identifierHandlerProvider.GetHandler().Format(certificate.HolderIdentifier);

            // Otherwise the handler matching the certificate's type formats the value, and its
            // alias is put in parentheses before it.
            var handler = identifierHandlerProvider.GetHandlerOfType(certificate.IdentifierType);
            return $"({handler.Alias}) {handler.Format(certificate.HolderIdentifier)}";
        }

        /// <summary>
        /// Formats row 1 as the header: each cell's value, a property or column name, is looked up
        /// with the prefix, e.g. InvoiceHeader + Value gives InvoiceHeaderValue; found texts
        /// replace the cell with placeholders filled, and missing ones keep the raw name. Every
        /// header cell gets white bold text on a blue fill.
        /// </summary>
        private void formatWorkSheet(ExcelWorksheet ws, string headerLocalizerPrefix, IIdentifierHandler identifierHandler)
        {
            // Dimension.Columns covers the used range, so cells to the right of the data are not
            // styled.
            for (var c = 1; c <= ws.Dimension.Columns; c++)
            {
                var cell = ws.Cells[1, c];
                var localized = reportServiceLocalizer[$"{headerLocalizerPrefix}{cell.Value}"];
                if (!localized.ResourceNotFound)
                {
                    // {IdentifierName} becomes the MultipleIdentifiers text when several
                    // identifiers per user are enabled, otherwise the handler's Name;
                    // {CompanyIdentifierName} always becomes the handler's CompanyIdentifierName.
                    cell.Value = reportServiceLocalizer[$"{headerLocalizerPrefix}{cell.Value}"].Value
                        .Replace(IdentifierNameParam, identifierScopeConfig.EnableMultipleIdentifiersPerUser ? reportServiceLocalizer["MultipleIdentifiers"].Value : identifierHandler.Name)
                        .Replace(CompanyIdentifierNameParam, identifierHandler.CompanyIdentifierName);
                }

                cell.Style.Font.Bold = true;
                cell.Style.Font.Color.SetColor(System.Drawing.Color.White);
                cell.Style.Fill.PatternType = ExcelFillStyle.Solid;
                cell.Style.Fill.BackgroundColor.SetColor(System.Drawing.Color.FromArgb(48, 84, 150));
            }
            // These sheet-wide styles apply to every cell after the header styling; WrapText is
            // switched on only after the autofit.
            ws.Cells.Style.VerticalAlignment = ExcelVerticalAlignment.Center;
            ExcelHelper.AutoFitColumns(ws);
            ws.Cells.Style.WrapText = true;
        }

        /// <summary>
        /// Central writer for row models: opens the blob stream and ticket, then writes Excel or
        /// CSV; any other type, Pdf included, throws NotSupportedException.
        /// </summary>
        private async Task<TicketModel> generateReportAsync<T>(
            IEnumerable<T> data,
            ReportFileTypes fileType,
            string headerPrefix,
            string? filename = null)
        {
            // The ticket is returned once the writer has finished; the Excel and CSV writers
            // dispose the stream themselves.
            var (ticket, stream) = await generateReportWriteStreamAsync(fileType, filename);
            switch (fileType)
            {
                case ReportFileTypes.Excel:
                    generateWorksheetReport(data, headerPrefix, stream);
                    break;
                case ReportFileTypes.Csv:
                    generateCsvReport(data, headerPrefix, stream);
                    break;
                default:
                    throw new NotSupportedException($"Unsupported type: {fileType.GetType()}");
            }
            return ticket;
        }

        /// <summary>
        /// Allocates a new Guid, opens a write stream on that blob in the Temp folder, and builds
        /// the ticket for the same Guid; without a filename the localized DocumentsReport text is
        /// used.
        /// </summary>
        private async Task<(TicketModel, Stream)> generateReportWriteStreamAsync(ReportFileTypes fileType, string? filename = null)
        {
            var reportId = Guid.NewGuid();
            var stream = await blobStorage.OpenWriteAsync(BlobStorageFolders.Temp, reportId.ToString());
            return (
                new TicketModel
                {
                    Location = generateDownloadTicket(reportId, fileType, filename ?? reportServiceLocalizer["DocumentsReport"])
                },
                stream
            );
        }

        /// <summary>
        /// LoadFromCollection with true puts T's property names in row 1 and one row per item
        /// below, and formatWorkSheet then localizes that header.
        /// </summary>
        private void generateWorksheetReport<T>(IEnumerable<T> data, string headerLocalizerPrefix, Stream stream)
        {
            var identifierHandler = identifierHandlerProvider.GetHandler();

            // The blob stream is disposed together with the package once SaveAs has written it.
            using (stream)
            using (var ep = new ExcelPackage())
            {
                var worksheet = ep.Workbook.Worksheets.Add(reportServiceLocalizer["Report"]);
                worksheet.Cells.LoadFromCollection(data, true);
                formatWorkSheet(worksheet, headerLocalizerPrefix, identifierHandler);
                ep.SaveAs(stream);
            }
        }

        /// <summary>
        /// Returns an open CsvWriter positioned after the header; the caller owns it, and disposing
        /// it disposes the StreamWriter and, through it, the stream.
        /// </summary>
        private CsvWriter getCsvWriter(List<string> columnNames, string headerLocalizerPrefix, Stream stream)
        {
            // HasHeaderRecord is off because the header is written by hand with localized names;
            // fields are separated by semicolons and trimmed, and CurrentCulture drives value
            // formatting.
            var csvConfiguration = new CsvHelper.Configuration.CsvConfiguration(System.Globalization.CultureInfo.CurrentCulture)
            {
                HasHeaderRecord = false,
                TrimOptions = CsvHelper.Configuration.TrimOptions.Trim,
                MissingFieldFound = null,
                Delimiter = ";"
            };
            // Text is encoded as ISO-8859-1, and the first line, SEP=;, tells Excel which
            // delimiter the file uses before any header.
            var streamWriter = new StreamWriter(stream, System.Text.Encoding.GetEncoding("ISO-8859-1"));
            streamWriter.WriteLine($"SEP={csvConfiguration.Delimiter}");
            var identifierHandler = identifierHandlerProvider.GetHandler();
            var csvWriter = new CsvWriter(streamWriter, csvConfiguration);
            foreach (var column in columnNames)
            {
                var localizedColumnName = reportServiceLocalizer[headerLocalizerPrefix + column];
                // Same placeholder rules as formatWorkSheet; a column without a resource keeps its
                // raw name.
                var localized = !localizedColumnName.ResourceNotFound
                    ? localizedColumnName.Value
                        .Replace(IdentifierNameParam, identifierScopeConfig.EnableMultipleIdentifiersPerUser ? reportServiceLocalizer["MultipleIdentifiers"].Value : identifierHandler.Name)
                        .Replace(CompanyIdentifierNameParam, identifierHandler.CompanyIdentifierName)
                    : column;
                csvWriter.WriteField(localized);
            }
            csvWriter.NextRecord();
            return csvWriter;
        }

        /// <summary>
        /// Header names come from T's public properties through reflection, and WriteRecords writes
        /// each item's properties as one row with no second header, since HasHeaderRecord is off.
        /// </summary>
        private void generateCsvReport<T>(IEnumerable<T> data, string headerLocalizerPrefix, Stream stream)
        {
            var columnNames = typeof(T)
                .GetProperties()
                .Select(p => p.Name)
                .ToList();
            
            using (var csvWriter = getCsvWriter(columnNames, headerLocalizerPrefix, stream))
            {
                csvWriter.WriteRecords(data);
            }
        }

        /// <summary>
        /// Writes an A4 PDF with 1 cm margins on every side: a centered title, then for each
        /// document an information table followed by signer, approver and observer tables.
        /// </summary>
        private async Task<TicketModel> generateDocumentsPdfReportAsync(List<Document> documents, bool isOrganizationReport, string? filename = null)
        {
            var (ticket, stream) = await generateReportWriteStreamAsync(ReportFileTypes.Pdf, filename);
            using (stream)
            {
                var pdfDoc = new iTextSharp.text.Document(iTextSharp.text.PageSize.A4, 
                    PdfExtensions.CentimetersToPoints(1), PdfExtensions.CentimetersToPoints(1),
                    PdfExtensions.CentimetersToPoints(1), PdfExtensions.CentimetersToPoints(1));
                // Writer and document are opened before content is added and closed at the end,
                // with the XMP metadata created before closing.
                var pdfWriter = iTextSharp.text.pdf.PdfWriter.GetInstance(pdfDoc, stream);
                pdfWriter.Open();
                pdfDoc.Open();
                
                var reportTitle = filename ?? reportServiceLocalizer["DocumentsReport"];
                // In iTextSharp, Alignment 1 centers the title.
                var title = new iTextSharp.text.Paragraph(reportTitle, PdfBuildingUtils.HelveticaTitle) { Alignment = 1 };

                pdfDoc.Add(title);
                pdfDoc.AddNewLine();
                var identifierHandler = identifierHandlerProvider.GetHandler();
                foreach (var document in documents)
                {
                    addDocumentInformations(pdfDoc, document, isOrganizationReport, identifierHandler);

                    // Participant tables are produced only when the document has flow actions;
                    // observers come from document.Observers but are listed only inside this
                    // branch.
                    if (document.FlowActions.Any())
                    {
                        // Signers combine direct Signer actions with the users of each SignRule,
                        // in that order.
                        var signers = document.FlowActions.OfType<Entities.Signer>()
                            .Select(reportConverter.ToFlowActionInformationsModel)
                            .ToList();
                        signers.AddRange(document.FlowActions.OfType<SignRule>().SelectMany(sr => sr.SignRuleUsers).Select(reportConverter.ToFlowActionInformationsModel));

                        var approvers = document.FlowActions.OfType<Entities.Approver>()
                            .Select(reportConverter.ToFlowActionInformationsModel)
                            .ToList();

                        var observers = document.Observers.ConvertAll(reportConverter.ToFlowActionInformationsModel);

                        if (signers.Any())
                        {
                            // addSpaceAfter is true only on the document's last participant table,
                            // so a single gap follows each document block; e.g. signers and
                            // approvers without observers give false, then true.
                            addDocumentFlowActions(pdfDoc, signers,
                                reportServiceLocalizer["DocumentHeaderSigners"],
                                addSpaceAfter: !approvers.Any() && !observers.Any()
                                );
                        }

                        if (approvers.Any())
                        {
                            addDocumentFlowActions(pdfDoc, approvers,  
                                reportServiceLocalizer["DocumentHeaderApprovers"],
                                addSpaceAfter: !observers.Any()
                            );
                        }

                        if (observers.Any())
                        {
                            // Observers have no title or status, so their table uses two wide
                            // columns.
                            addDocumentFlowActions(pdfDoc, observers, 
                                reportServiceLocalizer["DocumentHeaderObservers"],
                                addSpaceAfter: true,
                                addStatusColumn: false
                            );
                        }
                    }
                }
                pdfWriter.CreateXmpMetadata();
                pdfDoc.Close();
                pdfWriter.Close();
                
                // The ticket is returned inside the using block, so the stream is disposed after
                // the PDF is closed.
                return ticket;
            }
        }

        /// <summary>
        /// Adds one labeled table per document. Spans pair up to 12 per row (7 + 5); in the user
        /// report the Id cell takes all 12 because the organization-only IsDeleted cell is absent.
        /// </summary>
        private void addDocumentInformations(iTextSharp.text.Document doc, Document document, bool isOrganizationReport, IIdentifierHandler identifierHandler)
        {
            var table = PdfBuildingUtils.GetInitializedTable();
            var cadastrarioPrefix = DocumentHeaderLocalizerPrefix;
            table.AddTitleRow(document.Name);
            var dateColumnSpan = isOrganizationReport ? 7 : 12;
            table.AddTextWithLabel(reportServiceLocalizer[$"{cadastrarioPrefix}Id"], document.Id.ToString(), dateColumnSpan,0);

            if (isOrganizationReport)
            {
                table.AddTextWithLabel(reportServiceLocalizer[$"{cadastrarioPrefix}IsDeleted"], reportHelper.FormatBoolean(document.IsDeleted), 5, 0);
            }

            // The status text is found by using document.StatusCode directly as the localizer key.
            table.AddTextWithLabel(reportServiceLocalizer[$"{cadastrarioPrefix}Status"], reportServiceLocalizer[document.StatusCode],7,0);
            table.AddTextWithLabel(reportServiceLocalizer[$"{cadastrarioPrefix}SignaturesCount"],
                ReportHelper.GetSignaturesCount(document).ToString(),5,0);
            
            table.AddTextWithLabel(reportServiceLocalizer[$"{cadastrarioPrefix}CreatedBy"],
                ReportHelper.GetCreatorName(document, PdfEmptyFieldValue),7,0);
            table.AddTextWithLabel(reportServiceLocalizer[$"{cadastrarioPrefix}Organization"],
                ReportHelper.GetOrganizationName(document, PdfEmptyFieldValue),5,0);

            var creatorEmailAddress = ReportHelper.GetCreatorEmailAddress(document, PdfEmptyFieldValue);
            var creatorIdentifier = ReportHelper.GetCreatorIdentifier(document, identifierHandler, PdfEmptyFieldValue);
            // The creator email and identifier row is added only when at least one of the two
            // strings is non-empty.
            if (!string.IsNullOrEmpty(creatorEmailAddress) || !string.IsNullOrEmpty(creatorIdentifier))
            {
                table.AddTextWithLabel(reportServiceLocalizer[$"{cadastrarioPrefix}CreatorEmailAddress"],
                    creatorEmailAddress, 7, 0);
                // The creator identifier label gets {IdentifierName} replaced the same way as the
                // sheet headers.
                table.AddTextWithLabel(
                    reportServiceLocalizer[$"{cadastrarioPrefix}CreatorIdentifier"].Value.Replace(IdentifierNameParam, identifierScopeConfig.EnableMultipleIdentifiersPerUser ? reportServiceLocalizer["MultipleIdentifiers"].Value : identifierHandler.Name),
                    creatorIdentifier, 5, 0);
            }

            table.AddTextWithLabel(reportServiceLocalizer[$"{cadastrarioPrefix}CreationDate"],
                identifierHandler.FormatDate(document.CreationDate),7,0);
            table.AddTextWithLabel(reportServiceLocalizer[$"{cadastrarioPrefix}UpdateDate"],
                identifierHandler.FormatDate(document.UpdateDate),5,0);

            // Organization reports add the raw FileSize number and the envelope flag as a last 7 +
            // 5 row.
            if (isOrganizationReport)
            {
                table.AddTextWithLabel(reportServiceLocalizer[$"{cadastrarioPrefix}FileSize"],
                    document.FileSize.ToString(),7,0);
                table.AddTextWithLabel(reportServiceLocalizer[$"{cadastrarioPrefix}IsEnvelope"],
                    reportHelper.FormatBoolean(document.IsEnvelope),5,0);
            }
            doc.Add(table);
        }

        /// <summary>
        /// Adds a participant table with small spacer lines around its title. With the status
        /// column, the four columns span 3 each (3 + 3 + 3 + 3 = 12); without it, Name and
        /// Identifier span 6 each (6 + 6 = 12).
        /// </summary>
        private void addDocumentFlowActions(iTextSharp.text.Document doc, List<FlowActionInformationsModel> flowActions,
            string tableTitle, bool addSpaceAfter, bool addStatusColumn = true)
        {
            var flowActionsTable = PdfBuildingUtils.GetInitializedTable(relativeWidth: 3, addSpaceAfter:addSpaceAfter);
            var cadastrarioPrefix = DocumentHeaderLocalizerPrefix;
            flowActionsTable.AddNewSmallLine();
            flowActionsTable.AddTitleRow(tableTitle);
            flowActionsTable.AddNewSmallLine();

            var flowActionCollSpan = addStatusColumn ? 3 : 6;
            flowActionsTable.AddHeader(reportServiceLocalizer[$"{cadastrarioPrefix}Name"], flowActionCollSpan);
            flowActionsTable.AddHeader(reportServiceLocalizer[$"{cadastrarioPrefix}Identifier"], flowActionCollSpan);
            if (addStatusColumn)
            {
                flowActionsTable.AddHeader(reportServiceLocalizer[$"{cadastrarioPrefix}Title"], 3);
                flowActionsTable.AddHeader(reportServiceLocalizer[$"{cadastrarioPrefix}Status"], 3);
            }

            // Cells are added in header order, so each participant fills exactly one row.
            foreach (var flowAction in flowActions)
            {
                flowActionsTable.AddText(flowAction.Name, flowActionCollSpan);
                flowActionsTable.AddText(flowAction.Identifier, flowActionCollSpan);

                if (addStatusColumn)
                {
                    flowActionsTable.AddText(flowAction.Title, 3);
                    flowActionsTable.AddText(flowAction.Status, 3);
                }
            }

            doc.Add(flowActionsTable);
        }

        #endregion
        
        #region models
        
        /// <summary>
        /// Row models below are written through reflection: their property names become the column
        /// headers and the suffix of each header's localizer key, so renaming a property changes
        /// the header key.
        /// </summary>
        private class InvoiceTransactionRowModel
        {
            public int Id { get; set; }
            public string Date { get; set; }
            public string Type { get; set; }
            public string DocumentId { get; set; }
            public string DocumentCreatedBy { get; set; }
        }

        /// <summary>
        /// Summary sheet row with the localized transaction type, count and value; three columns,
        /// so the open-invoice warning in column 5 sits after one empty column.
        /// </summary>
        private class InvoiceTotalRowModel
        {
            public string Type { get; set; }
            public int TransactionTotal { get; set; }
            public decimal Value { get; set; }
        }

        /// <summary>
        /// Used only for the charges sheet, which exists only when the invoice has charges.
        /// </summary>
        private class InvoiceChargeRowModel
        {
            public string Date { get; set; }
            public string EntityName { get; set; }
            public decimal Value { get; set; }
        }
        
        /// <summary>
        /// Organization listing row; Name holds the owner's name for personal accounts.
        /// </summary>
        private class OrganizationRowModel
        {
            public string Id { get; set; }
            public string Name { get; set; }
            public string Identifier { get; set; }
            public string CreationDate { get; set; }
            public string UpdateDate { get; set; }
        }

        /// <summary>
        /// Billing listing row; the booleans are preformatted strings from
        /// reportHelper.FormatBoolean, and TrialDate is empty when there is no trial.
        /// </summary>
        private class OrganizationBillingRowModel
        {
            public string Id { get; set; }
            public string Name { get; set; }
            public string Identifier { get; set; }
            public string IsPersonalAccount { get; set; }
            public string IsBlocked { get; set; }
            public string IsBillingDisabled { get; set; }
            public string CreationDate { get; set; }
            public string TrialDate { get; set; }
        }

        /// <summary>
        /// Common user columns; InstanceUserRolesRowModel implements it and adds the subscription
        /// columns.
        /// </summary>
        private interface IUserReportRow
        {
            string UserId { get; set; }
            string UserName { get; set; }
            string Identifier { get; set; }
            string Email { get; set; }
            string Phone { get; set; }
            string Roles { get; set; }
        }

        /// <summary>
        /// Used for both instance users and subscription memberships; instance rows carry empty
        /// SubscriptionId and SubscriptionName.
        /// </summary>
        private sealed class InstanceUserRolesRowModel : IUserReportRow
        {
            public string UserId { get; set; }
            public string UserName { get; set; }
            public string Identifier { get; set; }
            public string Email { get; set; }
            public string Phone { get; set; }
            public string SubscriptionId { get; set; }
            public string SubscriptionName { get; set; }
            public string Roles { get; set; }
        }

        /// <summary>
        /// Used only for its property names, which form the four fixed template headers;
        /// GenerateTemplateReportAsync writes the cells by hand, so a property change here must be
        /// matched there.
        /// </summary>
        private sealed class TemplateReportRow
        {
            public string Id { get; set; }
            public string Name { get; set; }
            public string CreationDate { get; set; }
            public string IsDeleted { get; set; }
        }
        
        /// <summary>
        /// Event row; Date keeps seconds, and Details is copied as given.
        /// </summary>
        private sealed class EventsReportRow
        {
            public string Id { get; set; }
            public string Date { get; set; }
            public string Operation { get; set; }
            public string EntityId { get; set; }
            public string EntityType { get; set; }
            public string AgentId { get; set; }
            public string AgentName { get; set; }
            public string SubscriptionId { get; set; }
            public string SubscriptionName { get; set; }
            public string Details { get; set; }
        }

        /// <summary>
        /// Certificate row; every value is a preformatted string, TotalUses included.
        /// </summary>
        private sealed class CertificatesReportRow
        {
            public string Id { get; set; }
            public string HolderName { get; set; }
            public string HolderIdentifier { get; set; }
            public string CertificateAuthority { get; set; }
            public string ValidityStartDate { get; set; }
            public string ValidityEndDate { get; set; }
            public string LastUsedDate { get; set; }
            public string TotalUses { get; set; }
        }
        
        #endregion
    }
}
