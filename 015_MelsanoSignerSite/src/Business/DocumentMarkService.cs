using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Business.Util;
using Melsano.Signer.Site.Classes;
using iTextSharp.text.pdf;

namespace Melsano.Signer.Site.Business;

public class DocumentMarkService
{
    private readonly DocumentMarkRepository documentMarkRepository;

    public DocumentMarkService(DocumentMarkRepository documentMarkRepository)
    {
        this.documentMarkRepository = documentMarkRepository;
    }

    /// <summary>
    /// The PDF's page count; the stream is left open and rewound for its next reader.
    /// </summary>
    public int GetPdfNumberOfPages(Stream file)
    {
        int pages;
        using (var reader = new PdfReader(new IndisposableStream<Stream>(file.SeekBegin()), forceRead: false))
        {
            pages = reader.NumberOfPages;
        }
        file.SeekBegin();
        return pages;
    }

    /// <summary>
    /// The areas of the document's pre-positioned marks, where its participants' signatures go.
    /// </summary>
    public async Task<List<ReservedMarkArea>> GetReservedMarkAreasAsync(Guid documentId)
    {
        var marks = await documentMarkRepository.SelectByDocumentIdAsync(documentId, isPrePositioned: true);
        return marks.ConvertAll(m => new ReservedMarkArea(m.PageNumber, m.TopLeftX, m.TopLeftY, m.Width, m.Height));
    }
}
