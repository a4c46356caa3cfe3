/*
 * Defines the requests that produce downloadable reports of documents, organizations, invoices,
 * events, certificates, terms of use and users. Each request picks an output format from
 * ReportFileTypes. Some requests also pick a report kind with a separate enum, and the rest filter
 * by date range, selected ids, month and year, or a search term.
 */
using System;
using System.Collections.Generic;
using Melsano.Signer.Api.Attachments;
using Melsano.Signer.Api.Billing;
using Melsano.Signer.Api.DocumentMark;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Observers;
using Melsano.Signer.Api.Organizations;
using Melsano.Signer.Api.Payments;
using Melsano.Signer.Api.Signature;
using Melsano.Signer.Api.Transactions;
using Melsano.Signer.Api.Users;

namespace Melsano.Signer.Api.Reports;

public class DocumentsReportByDateRequest
{
    /// <summary>
    /// Plain DateTime: the Utc suffix names the intent, but the type itself neither carries an
    /// offset nor forces DateTimeKind.Utc.
    /// </summary>
    public DateTime EndDateUtc { get; set; }
    public ReportTypes ReportType { get; set; }
    public DateTime StartDateUtc { get; set; }
    /// <summary>
    /// Here Type is the file format and ReportType the report kind; invoice and user reports name
    /// the format FileType instead.
    /// </summary>
    public ReportFileTypes Type { get; set; }
}

public class DocumentsReportBySelectionRequest
{
    public List<Guid> Ids { get; set; }
    public ReportFileTypes Type { get; set; }
}

public class OrganizationsReportRequest
{
    public ReportFileTypes Type { get; set; }
}

public class OrganizationsInvoicesReportByDateRequest
{
    public ReportFileTypes FileType { get; set; }
    /// <summary>
    /// Month and Year are plain integers with no range check in this class.
    /// </summary>
    public int Month { get; set; }
    public OrganizationsInvoicesReportTypes ReportType { get; set; }
    public int Year { get; set; }
}

public class EventsReportRequest
{
    public DateTime EndDateUtc { get; set; }
    public string SearchTerm { get; set; }
    public DateTime StartDateUtc { get; set; }
    public ReportFileTypes Type { get; set; }
}

public class CertificateReportRequest
{
    public CertificateFilter? CertificateFilter { get; set; }
    public string SearchTerm { get; set; }
    public ReportFileTypes Type { get; set; }
}

public class TermsOfUseReportRequest
{
    /// <summary>
    /// Nullable, so the report can be asked for without naming a terms-of-use version.
    /// </summary>
    public int? TermsOfUseVersionId { get; set; }
    public ReportFileTypes Type { get; set; }
}

public class UsersReportRequest
{
    public ReportFileTypes FileType { get; set; }
    public UsersReportTypes ReportType { get; set; }
}
