using iTextSharp.text.pdf;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;

namespace Melsano.Signer.Site.Business;

/// <summary>
/// Envelopes (written from their caller, CreateDocumentsAsync): the uploaded PDFs become one
/// document whose parts are kept with the page each starts at.
/// </summary>
public partial class DocumentService
{
    /// <summary>
    /// Merges the parts, in their order, into one PDF stored as a new upload named after the
    /// envelope; each part is returned with its first page in the envelope and its page count.
    /// </summary>
    private async Task<(List<DocumentFileDto> Parts, FileUploadModel Envelope)> combinePdfInBlobAsync(List<FileUploadModel> files, string envelopeName)
    {
        var parts = new List<DocumentFileDto>();
        var output = new MemoryStream();
        var pdf = new iTextSharp.text.Document();
        var copy = new PdfCopy(pdf, output);
        pdf.Open();
        int nextPage = 1;
        foreach (var file in files)
        {
            var reader = new PdfReader(await blobStorage.GetAsync(BlobStorageFolders.Uploads, file.Id));
            for (int page = 1; page <= reader.NumberOfPages; page++)
            {
                copy.AddPage(copy.GetImportedPage(reader, page));
            }
            parts.Add(new DocumentFileDto(file) { StartPage = nextPage, NumberPages = reader.NumberOfPages });
            nextPage += reader.NumberOfPages;
            copy.FreeReader(reader);
            reader.Close();
        }
        pdf.Close();

        var envelope = new FileUploadModel
        {
            Id = Guid.NewGuid().ToString(),
            Name = envelopeName + ".pdf",
            DisplayName = envelopeName,
            ContentType = "application/pdf",
        };
        await blobStorage.PutAsync(BlobStorageFolders.Uploads, envelope.Id, output.ToArray());
        return (parts, envelope);
    }

    /// <summary>
    /// Pre-positioned marks placed on a part move to that part's pages in the envelope (page 0, the
    /// part's last page); they no longer name an upload, as the envelope's marks name none.
    /// </summary>
    private static void mapEnvelopePartMarksToEnvelopePages(List<FlowActionCreateModel> flowActions, List<DocumentFileDto> parts)
    {
        foreach (var mark in flowActions?.SelectMany(fa => fa.PrePositionedMarks ?? []) ?? [])
        {
            var part = parts.FirstOrDefault(p => p.File.Id == mark.UploadId);
            if (part == null)
            {
                continue;
            }
            if (mark.PageNumber.HasValue)
            {
                mark.PageNumber = mark.PageNumber == 0
                    ? part.StartPage + part.NumberPages - 1
                    : part.StartPage + mark.PageNumber - 1;
            }
            mark.UploadId = null;
        }
    }

    /// <summary>
    /// A new version of an envelope (written from its caller, the documents controller): the new parts are merged as
    /// the envelope's creation merges them and replace its parts; the merged file is the document's new version.
    /// </summary>
    public async Task EnvelopeAddVersionAsync(Entities.Document doc, EnvelopeAddVersionRequest request)
    {
        var (parts, envelopeFile) = await combinePdfInBlobAsync(request.Files, doc.Name);
        dbContext.RemoveRange(await documentFileRepository.SelectByDocumentIdAndTypeAsync(doc.Id, DocumentFileTypes.EnvelopePart));
        var partsDictionary = await buildFilesDictionaryAsync(request.Files, subscriptionId: doc.SubscriptionId, isEnvelope: true);
        await documentFileRepository.CreateAsync(doc, business.CurrentAgent, DocumentFileTypes.EnvelopePart, parts, partsDictionary);

        await ReplaceDocumentVersionAsync(doc, new DocumentAddVersionRequest
        {
            File = envelopeFile,
            DisablePendingActionNotifications = request.DisablePendingActionNotifications,
            AdditionalInfo = request.AdditionalInfo,
            PrePositionedMarks = request.PrePositionedMarks,
        });
    }
}
