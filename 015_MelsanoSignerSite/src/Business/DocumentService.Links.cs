using System.Security.Claims;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Entities;

namespace Melsano.Signer.Site.Business;

/// <summary>
/// The documents controller's share link, posted files and scheduled expiration (written from the controller's calls
/// and the sibling flows: the download tickets, the envelope parts, the creation's expiration job).
/// </summary>
public partial class DocumentService
{
    /// <summary>
    /// A link to the document in the requested form: the download ticket its viewers get, recorded as a shared link.
    /// </summary>
    public async Task<ShareLinkModel> GetShareLinkAsync(Document doc, ShareLinkRequest request)
    {
        var url = await GenerateDocumentDownloadTicketAsync(doc, request.Type, null, false, null);
        business.AddEvent(EventTypes.GenerateShareLink, doc, request.Type.ToString());
        await dbContext.SaveChangesAsync();
        return new ShareLinkModel { Url = url };
    }

    /// <summary>
    /// Uploads kept as the document's result files (stored as the envelope parts are, without a validation stamp).
    /// </summary>
    public async Task<List<DocumentFile>> CreateFilesAsync(Document doc, PostDocumentFilesRequest request, ClaimsPrincipal claims)
    {
        var filesDictionary = await buildFilesDictionaryAsync(request.Files, subscriptionId: doc.SubscriptionId, isEnvelope: true);
        var files = await documentFileRepository.CreateAsync(doc, business.CurrentAgent, DocumentFileTypes.Result, request.Files, filesDictionary);
        await dbContext.SaveChangesAsync();
        return files;
    }

    /// <summary>
    /// Schedules the site's expiration job for the documents at the given date.
    /// </summary>
    public Task ScheduleExpireDocumentsJobAsync(ScheduleExpireDocumentsRequest request)
        => scheduleExpireDocumentsJobAsync(request.DocumentIds, request.ExpirationDate);
}
