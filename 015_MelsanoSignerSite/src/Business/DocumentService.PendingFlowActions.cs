using Melsano.Signer.Api;
using Melsano.Signer.Api.Documents;

namespace Melsano.Signer.Site.Business;

public partial class DocumentService
{
    /// <summary>
    /// The flow actions of the given documents with their participants' names, unless the instance turned this
    /// API off (DisablePendingFlowActionsApi).
    /// </summary>
    public async Task<DocumentPendingFlowActionsResponse> SelectDocumentPendingFlowActionsAsync(DocumentPendingFlowActionsRequest request)
    {
        if (appGeneralConfig.DisablePendingFlowActionsApi)
            throw exception.Api(ErrorCodes.FeatureDisabled);
        return await documentRepository.SelectDocumentPendingFlowActionsByIdsAsync(request.DocumentIds ?? []);
    }
}
