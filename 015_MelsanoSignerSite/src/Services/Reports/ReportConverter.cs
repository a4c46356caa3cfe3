/*
 * Turns documents, concluded-document events, flow participants and invoices into flat row models
 * for reports. Each document method fills its own extra columns, then passes the row to
 * ReportHelper, which fills the shared columns using the caller's identifier handler. The
 * flow-action methods do not take a handler from the caller. Instead, each looks one up from the
 * provider, keyed by the participant's identifier type. The invoice method builds its totals
 * either from the invoice's stored totals or from details loaded through the passed
 * InvoiceService. After construction no method assigns a field, so calls depend only on their
 * arguments and the injected services.
 */
using System.Linq;
using System.Threading.Tasks;
using Melsano.Pki;
using Melsano.Signer.Api.Invoices;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services.IdentifierHandlers;
using Melsano.Signer.Site.Services.Reports.Models;
using Melsano.Signer.Site.Services.Reports.Models.Invoices;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Services.Reports;

public class ReportConverter
{
    private ReportHelper ReportHelper;
    private IStringLocalizer<ReportService> ReportServiceLocalizer;
    private IdentifierHandlerProvider identifierHandlerProvider;
    /// <summary>
    /// Options value read once in the constructor and passed to every GetIdentifierLabel call when
    /// building participant identifiers.
    /// </summary>
    private readonly IdentifierScopeConfig identifierScopeConfig;

    public ReportConverter(ReportHelper reportHelper,
        IStringLocalizer<ReportService> reportServiceLocalizer,
        IdentifierHandlerProvider identifierHandlerProvider,
        IOptions<IdentifierScopeConfig> identifierScopeConfig)
    {
        this.ReportHelper = reportHelper;
        this.ReportServiceLocalizer = reportServiceLocalizer;
        this.identifierHandlerProvider = identifierHandlerProvider;
        this.identifierScopeConfig = identifierScopeConfig.Value;
    }

    /// <summary>
    /// Folder stays null when the document has no folder. SetDocumentWithFlowReportData then fills
    /// the remaining columns on the same row instance.
    /// </summary>
    public FolderDocumentsRowModel ToFolderDocumentsRowModel(Document document, IIdentifierHandler identifierHandler)
    {            
        var row = new FolderDocumentsRowModel()
        {
            Folder = document.Folder?.Name,
        };

        this.ReportHelper.SetDocumentWithFlowReportData(document, identifierHandler, row);

        return row;
    }

    public UserDocumentsRowModel ToUserDocumentsRowModel(Document document, IIdentifierHandler identifierHandler)
    {
        var row = new UserDocumentsRowModel();
        this.ReportHelper.SetDocumentWithFlowReportData(document, identifierHandler, row);
        return row;
    }

    public OrganizationDocumentsRowModel ToOrganizationDocumentsRowModel(Document document, IIdentifierHandler identifierHandler)
    {
        // FileSize is copied as is. The two flags go through FormatBoolean, so the row holds
        // display text rather than booleans.
        var row = new OrganizationDocumentsRowModel()
        {
            FileSize = document.FileSize,
            IsDeleted = this.ReportHelper.FormatBoolean(document.IsDeleted),
            IsEnvelope = this.ReportHelper.FormatBoolean(document.IsEnvelope),
        };

        this.ReportHelper.SetDocumentWithFlowReportData(document, identifierHandler, row);

        return row;
    }

    /// <summary>
    /// Unlike the folder, user and organization rows, this row is filled by SetDocumentReportData
    /// rather than the flow variant.
    /// </summary>
    public InstanceDocumentsRowModel ToInstanceDocumentsRowModel(Document document, IIdentifierHandler identifierHandler)
    {
        var row = new InstanceDocumentsRowModel()
        {
            MimeType = document.MimeType,
            IsDeleted = this.ReportHelper.FormatBoolean(document.IsDeleted),
            IsEnvelope = this.ReportHelper.FormatBoolean(document.IsEnvelope),
        };

        this.ReportHelper.SetDocumentReportData(document, identifierHandler, row);

        return row;
    }

    public InstanceConcludedDocumentsRowModel ToInstanceConcludedDocumentsRowModel(ConcludedDocumentEventDto concludedDocumentEvent, IIdentifierHandler identifierHandler)
    {
        // Builds a Document in memory from the event so the same SetDocumentReportData path used
        // for instance rows can fill the shared columns. A null CreatedByUser makes the creator an
        // Application with only id and name. Otherwise the creator is a User that also carries the
        // email address and identifier.
        var document = new Document()
        {
            Id = concludedDocumentEvent.Id,
            Name = concludedDocumentEvent.Name,
            StatusCode = concludedDocumentEvent.StatusCode,
            CreationDateUtc = concludedDocumentEvent.CreationDateUtc,
            UpdateDateUtc = concludedDocumentEvent.UpdateDateUtc,
            CreatedBy = concludedDocumentEvent.CreatedByUser is null ?
                new Application()
                {
                    Id = concludedDocumentEvent.CreatedById,
                    Name = concludedDocumentEvent.CreatedByName,
                } :
                new User()
                {
                    Id = concludedDocumentEvent.CreatedById,
                    Name = concludedDocumentEvent.CreatedByName,
                    EmailAddress = concludedDocumentEvent.CreatedByUser.EmailAddress,
                    Identifier = concludedDocumentEvent.CreatedByUser.Identifier,
                },
            Subscription = concludedDocumentEvent.Organization,
            MimeType = concludedDocumentEvent.MimeType,
            IsDeleted = concludedDocumentEvent.IsDeleted,
            IsEnvelope = concludedDocumentEvent.IsEnvelope,
        };

        // Only ConclusionDate is specific to this row. It is formatted by the caller's handler, so
        // its format matches the other dates that handler produces.
        var row = new InstanceConcludedDocumentsRowModel()
        {
            MimeType = concludedDocumentEvent.MimeType,
            IsDeleted = this.ReportHelper.FormatBoolean(concludedDocumentEvent.IsDeleted),
            IsEnvelope = this.ReportHelper.FormatBoolean(concludedDocumentEvent.IsEnvelope),
            ConclusionDate = identifierHandler.FormatDate(concludedDocumentEvent.ConclusionDate),
        };

        this.ReportHelper.SetDocumentReportData(document, identifierHandler, row);

        return row;
    }

    /// <summary>
    /// The handler is picked per signer from its IdentifierType, so signers with different
    /// identifier types in one report are labelled differently. Identifier is null when the signer
    /// has no user, and Title falls back to an empty string.
    /// </summary>
    public FlowActionInformationsModel ToFlowActionInformationsModel(Entities.Signer signer)
    {
        var handler = identifierHandlerProvider.GetHandlerOfType(signer.IdentifierType);

        return new FlowActionInformationsModel
        {
            Name = signer.User?.Name,
            Identifier = signer.User is not null ? handler.GetIdentifierLabel(signer.User, identifierScopeConfig) : null,
            Status = this.ReportHelper.FormatSignerStatus(signer, handler),
            Title = signer.Title ?? string.Empty,
        };
    }

    /// <summary>
    /// Title comes from the related sign rule and is empty when the rule or its title is missing.
    /// </summary>
    public FlowActionInformationsModel ToFlowActionInformationsModel(SignRuleUser signRuleUser)
    {
        var handler = identifierHandlerProvider.GetHandlerOfType(signRuleUser.IdentifierType);

        return new FlowActionInformationsModel
        {
            Name = signRuleUser.User?.Name,
            Identifier = signRuleUser.User is not null ? handler.GetIdentifierLabel(signRuleUser.User, identifierScopeConfig) : null,
            Status = this.ReportHelper.FormatSignerStatus(signRuleUser, handler),
            Title = signRuleUser.SignRule?.Title ?? string.Empty,
        };
    }

    /// <summary>
    /// A completed approver shows its UpdateDate formatted as the status. Any other status shows
    /// the localized "Pending" text.
    /// </summary>
    public FlowActionInformationsModel ToFlowActionInformationsModel(Approver approver)
    {
        var handler = identifierHandlerProvider.GetHandlerOfType(approver.IdentifierType);
        return new FlowActionInformationsModel
        {
            Name = approver.User?.Name,
            Identifier = approver.User is not null ? handler.GetIdentifierLabel(approver.User, identifierScopeConfig) : null,
            Status = approver.Status == Melsano.Signer.Api.ActionStatus.Completed ? handler.FormatDate(approver.UpdateDate) : this.ReportServiceLocalizer["Pending"],
            Title = approver.Title ?? string.Empty,
        };
    }

    /// <summary>
    /// Observer rows carry only name and identifier from GetObserverDisplay, and Status and Title
    /// keep the model's defaults.
    /// </summary>
    public FlowActionInformationsModel ToFlowActionInformationsModel(Observer observer)
    {
        var (name, identifier) = this.ReportHelper.GetObserverDisplay(observer);
        return new FlowActionInformationsModel
        {
            Name = name,
            Identifier = identifier,
        };
    }

    public async Task<SubscriptionsInvoiceRowModel> ToSubscriptionsInvoiceRowModelAsync(Invoice invoice, IIdentifierHandler identifierHandler, InvoiceService invoiceService)
    {
        var hasOwner = invoice.Subscription.OwnerId.HasValue;
        // Without a DetailsJsonStorageId the totals come from the invoice's InvoiceTotals list.
        // Otherwise they are awaited from the stored details, which is the only asynchronous step
        // here.
        var invoiceTotalsModel = invoice.DetailsJsonStorageId is null ?
            invoice.InvoiceTotals.ConvertAll(t => new InvoiceTotalModel
            {
                TransactionType = t.TransactionType,
                Total = t.Total,
                TotalInTrialPeriod = t.TotalInTrialPeriod,
            }) :
            (await invoiceService.GetInvoiceDetailsDtoAsync(invoice)).Totals;
        // Counts both regular and trial-period documents of the two creation types. For example,
        // DocumentCreation 10 plus 2 in trial and IpesDocumentCreation 3 plus 0 gives 15. Other
        // transaction types are ignored, and an empty list gives 0.
        var documentsCreatedInTheMonth = invoiceTotalsModel
            .Where(t => t.TransactionType == Melsano.Signer.Api.TransactionTypes.DocumentCreation || t.TransactionType == Melsano.Signer.Api.TransactionTypes.IpesDocumentCreation)
            .Sum(t => t.Total + t.TotalInTrialPeriod);

        // With an owner, the row shows the owner's name and the first item of IdentifierOrEmail.
        // Without one, it shows the subscription's name and formatted company identifier, which
        // the code asserts is not null. Date joins month and year with a slash.
        return new SubscriptionsInvoiceRowModel()
        {
            Name = hasOwner ? invoice.Subscription.Owner.Name : invoice.Subscription.Name,
            Identifier = hasOwner ? identifierHandler.IdentifierOrEmail(invoice.Subscription.Owner).Item1 : identifierHandler.FormatCompanyIdentifier(invoice.Subscription.Identifier!),
            Date = $"{invoice.Month}/{invoice.Year}",
            TotalDocumentsCreated = documentsCreatedInTheMonth,
            Value = invoice.Value,
            Status = this.ReportHelper.FormatInvoiceStatus(invoice.Status),
        };
    }
}
