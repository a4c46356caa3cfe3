/*
 * Turns a typed row stream into a downloadable file. GenerateReportAsync first works out the
 * localized headers through getHeader, then opens a new blob named by a fresh id. It writes either
 * a CSV, streaming the rows straight through, or an Excel workbook, gathering the rows first. Once
 * the blob is closed it returns a ticket whose Location the report jobs put in the requester's
 * notification. Headers and CSV value formatting follow the current culture, which the report jobs
 * set by running it inside a context made from the requester's notification language.
 */
using System.Globalization;
using System.Text;
using CsvHelper;
using CsvHelper.Configuration;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Services.IdentifierHandlers;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using OfficeOpenXml;
using OfficeOpenXml.Style;

namespace Melsano.Signer.Site.Jobs.Reports;

/// <summary>
/// The report jobs' writer: the rows, read as the query streams them, go as a CSV or Excel file into the
/// temporary blob folder, laid out as ReportService lays out its reports (one column per row-model
/// property, headers localized by prefix + property name), and the ticketed /api/reports/{id} link that
/// downloads it is answered.
/// </summary>
public class EdgeReportService
{
    /// <summary>
    /// Holds the report file, written under the Temp folder with the report id as its name.
    /// </summary>
    private readonly BlobStorage blobStorage;
    /// <summary>
    /// Makes the ticketed download link for the report id.
    /// </summary>
    private readonly IAccessTicketProvider accessTicketProvider;
    private readonly IStringLocalizer<ReportService> reportServiceLocalizer;
    private readonly IdentifierHandlerProvider identifierHandlerProvider;
    /// <summary>
    /// Its EnableMultipleIdentifiersPerUser switch decides which name replaces {IdentifierName} in
    /// the headers.
    /// </summary>
    private readonly IdentifierScopeConfig identifierScopeConfig;

    public EdgeReportService(BlobStorage blobStorage, IAccessTicketProvider accessTicketProvider,
        IStringLocalizer<ReportService> reportServiceLocalizer, IdentifierHandlerProvider identifierHandlerProvider,
        IOptions<IdentifierScopeConfig> identifierScopeConfig)
    {
        this.blobStorage = blobStorage;
        this.accessTicketProvider = accessTicketProvider;
        this.reportServiceLocalizer = reportServiceLocalizer;
        this.identifierHandlerProvider = identifierHandlerProvider;
        this.identifierScopeConfig = identifierScopeConfig.Value;
    }

    /// <summary>
    /// entries is enumerated once, here, so a query behind it only runs now. filename does not name
    /// the blob; it goes into the link's query string as the download name.
    /// </summary>
    public async Task<TicketModel> GenerateReportAsync<T>(ReportFileTypes fileType, IAsyncEnumerable<T> entries, string headerPrefix, string filename, CancellationToken ct = default)
    {
        // The id is both the blob name and the last segment of the link path, which ties the link
        // to this file.
        var reportId = Guid.NewGuid();
        // There is one header per public property of T, in the order reflection returns them. For
        // example, a row model with Name and Status under the prefix DocumentHeader looks up
        // DocumentHeaderName and DocumentHeaderStatus.
        var columns = typeof(T).GetProperties().Select(p => getHeader(headerPrefix, p.Name)).ToList();
        await using (var stream = await blobStorage.OpenWriteAsync(BlobStorageFolders.Temp, reportId.ToString()))
        {
            switch (fileType)
            {
                case ReportFileTypes.Csv:
                    // There is no header record because the localized header row is written by
                    // hand below. Fields are separated by semicolons and formatted in the current
                    // culture.
                    var configuration = new CsvConfiguration(CultureInfo.CurrentCulture)
                    {
                        HasHeaderRecord = false, TrimOptions = TrimOptions.Trim, MissingFieldFound = null, Delimiter = ";"
                    };
                    // Text is encoded as ISO-8859-1, one byte per character. Both writers are
                    // disposed inside the blob's block, so buffered text is flushed before the
                    // blob is closed.
                    await using (var writer = new StreamWriter(stream, Encoding.GetEncoding("ISO-8859-1")))
                    await using (var csvWriter = new CsvWriter(writer, configuration))
                    {
                        // The first line, SEP=;, tells Excel which delimiter the file uses, so the
                        // header fields fill the second line.
                        await writer.WriteLineAsync($"SEP={configuration.Delimiter}");
                        columns.ForEach(csvWriter.WriteField);
                        await csvWriter.NextRecordAsync();
                        // CsvHelper maps each row's properties itself and writes rows as the
                        // stream yields them, rather than gathering them first.
                        await csvWriter.WriteRecordsAsync(entries, ct);
                    }
                    break;
                case ReportFileTypes.Excel:
                    // The workbook is built in memory before it is saved, so the rows are gathered first.
                    var rows = new List<T>();
                    await foreach (var entry in entries.WithCancellation(ct))
                    {
                        rows.Add(entry);
                    }
                    using (var ep = new ExcelPackage())
                    {
                        // The sheet is named with the localized Report text.
                        var worksheet = ep.Workbook.Worksheets.Add(reportServiceLocalizer["Report"]);
                        // LoadFromCollection writes property-name headers in row 1 and the rows
                        // from row 2. The loop below then overwrites row 1 with the localized
                        // headers: cell c takes columns[c - 1], so column 3 gets the third
                        // property's header.
                        worksheet.Cells.LoadFromCollection(rows, true);
                        for (var c = 1; c <= columns.Count; c++)
                        {
                            var cell = worksheet.Cells[1, c];
                            cell.Value = columns[c - 1];
                            cell.Style.Font.Bold = true;
                            cell.Style.Font.Color.SetColor(System.Drawing.Color.White);
                            cell.Style.Fill.PatternType = ExcelFillStyle.Solid;
                            cell.Style.Fill.BackgroundColor.SetColor(System.Drawing.Color.FromArgb(48, 84, 150));
                        }
                        worksheet.Cells.Style.VerticalAlignment = ExcelVerticalAlignment.Center;
                        ExcelHelper.AutoFitColumns(worksheet);
                        worksheet.Cells.Style.WrapText = true;
                        // The workbook is saved into the blob stream while that stream is still
                        // open.
                        ep.SaveAs(stream);
                    }
                    break;
                default:
                    // Any other file type throws before anything is written.
                    // RunRequestedReportAsync catches this, logs it and sends the error
                    // notification.
                    throw new NotSupportedException($"Unsupported type: {fileType}");
            }
        }
        // The link is built only after the blob stream has been disposed, so it points at a
        // complete file. For example, Excel with the title X gives /api/reports/{reportId} with
        // fileType=Excel and filename=X in the query.
        return new TicketModel
        {
            Location = accessTicketProvider.GetDownloadLink($"/api/reports/{reportId}",
                QueryString.Create(new Dictionary<string, string> { { "fileType", fileType.ToString() }, { "filename", filename } }))
        };
    }

    /// <summary>
    /// The localized header (prefix + column), with the identifier names filled in; the column's own name
    /// where there is no such text.
    /// </summary>
    private string getHeader(string headerPrefix, string column)
    {
        // The key is the prefix plus the property name, resolved in the current culture.
        var localized = reportServiceLocalizer[headerPrefix + column];
        if (localized.ResourceNotFound)
        {
            // When no resource exists for the key, the raw property name becomes the header.
            return column;
        }
        // The handler is fetched on each call, which means once per column.
        var identifierHandler = identifierHandlerProvider.GetHandler();
        // Both placeholders are replaced in every found text; a text without them comes back
        // unchanged.
        return localized.Value
            .Replace("{IdentifierName}", identifierScopeConfig.EnableMultipleIdentifiersPerUser ? reportServiceLocalizer["MultipleIdentifiers"].Value : identifierHandler.Name)
            .Replace("{CompanyIdentifierName}", identifierHandler.CompanyIdentifierName);
    }
}
