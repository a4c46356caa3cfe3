/*
 * Appends one text page to a PDF with iTextSharp. The page lists a heading, a notarization line
 * when a notary type is set, the document code, the validation address, the signers and the sign
 * rules. The stream overload does the work; the MemoryStream overload rewinds its input, collects
 * the result in a new stream and rewinds that stream for the caller.
 */
using Element = iTextSharp.text.Element;
using iTextSharp.text.pdf;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Configuration;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Business;

/// <summary>
/// The simplified manifest: a page appended to an uploaded PDF (where the validation stamp settings ask for
/// it, and always for notarized documents) naming the document's code, where it is validated, and the
/// participants who are to sign it.
/// </summary>
public class DocumentManifestService
{
    private readonly IOptions<AppGeneralConfig> appGeneralConfig;
    private readonly IOptions<GeneralConfig> generalConfig;

    public DocumentManifestService(IOptions<AppGeneralConfig> appGeneralConfig, IOptions<GeneralConfig> generalConfig)
    {
        this.appGeneralConfig = appGeneralConfig;
        this.generalConfig = generalConfig;
    }

    /// <returns>Whether the output holds the file with its manifest (always, for a readable PDF)</returns>
    public Task<bool> WriteSimplifiedManifestAsync(Stream input, Stream output, string docKey, List<SignerDto> signers, List<SignRuleDto> rules,
        NotaryTypes? notaryType, ValidationStampDto validationStamp, Guid? subscriptionId)
    {
        // The input is copied into memory because PdfReader is built here from the whole file as a
        // byte array, so the input stream need not be seekable.
        using var buffer = new MemoryStream();
        input.CopyTo(buffer);
        var reader = new PdfReader(buffer.ToArray());
        // CloseStream false keeps output open after the stamper closes, which the MemoryStream
        // overload needs so it can rewind and return it.
        var stamper = new PdfStamper(reader, output) { Writer = { CloseStream = false } };
        var pages = reader.NumberOfPages;
        // The new page takes the size of the last page; for example, a three-page document gets a
        // fourth page sized like page three.
        var size = reader.GetPageSize(pages);
        stamper.InsertPage(pages + 1, size);
        var content = stamper.GetOverContent(pages + 1);
        var font = BaseFont.CreateFont(BaseFont.HELVETICA, BaseFont.WINANSI, false);
        // Text starts 60 points below the top edge at x 50, and each line drops 16. On an A4 page
        // (842 points tall) the lines fall at 782, 766, 750 and so on.
        var y = size.Height - 60;
        foreach (var line in manifestLines(docKey, signers, rules, notaryType))
        {
            content.BeginText();
            content.SetFontAndSize(font, 10);
            content.ShowTextAligned(Element.ALIGN_LEFT, line, 50, y, 0);
            content.EndText();
            y -= 16;
        }
        stamper.Close();
        reader.Close();
        return Task.FromResult(true);
    }

    public async Task<MemoryStream> WriteSimplifiedManifestAsync(MemoryStream fileStream, string docKey, List<SignerDto> signers, List<SignRuleDto> rules,
        NotaryTypes? notaryType, ValidationStampDto validationStamp, Guid? subscriptionId)
    {
        fileStream.Position = 0;
        var output = new MemoryStream();
        await WriteSimplifiedManifestAsync(fileStream, output, docKey, signers, rules, notaryType, validationStamp, subscriptionId);
        output.Position = 0;
        return output;
    }

    /// <summary>
    /// Runs lazily as the caller iterates. Null signer or rule lists add no lines. A rule named
    /// Board needing 2 signatures from users A and B prints "  Board: 2 of A, B".
    /// </summary>
    private IEnumerable<string> manifestLines(string docKey, List<SignerDto> signers, List<SignRuleDto> rules, NotaryTypes? notaryType)
    {
        yield return "Manifest";
        if (notaryType != null)
            yield return $"Notarized document ({notaryType})";
        yield return $"Document code: {docKey}";
        // The address is derived from the configured SiteUrl, which must parse as an absolute URI
        // or the Uri constructor throws.
        yield return $"Validation: {appGeneralConfig.Value.GetDocumentValidationUri(new Uri(generalConfig.Value.SiteUrl))}";
        yield return "Signers:";
        foreach (var signer in signers ?? new List<SignerDto>())
            yield return string.IsNullOrEmpty(signer.Identifier) ? $"  {signer.SubjectName}" : $"  {signer.SubjectName} ({signer.Identifier})";
        foreach (var rule in rules ?? new List<SignRuleDto>())
            yield return $"  {rule.Name}: {rule.NumberRequiredSignatures} of {string.Join(", ", (rule.SignRuleUsers ?? new()).Select(u => u.Name))}";
    }
}
