using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Business.Util;

namespace Melsano.Signer.Site.Business;

public class DocumentMarkService
{
    private readonly DocumentMarkRepository documentMarkRepository;

    public DocumentMarkService(DocumentMarkRepository documentMarkRepository)
    {
        this.documentMarkRepository = documentMarkRepository;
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
