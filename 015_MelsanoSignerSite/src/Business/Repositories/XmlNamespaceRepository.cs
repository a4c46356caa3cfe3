/*
 * Stores a document's XML namespace list as a UTF-8 JSON blob, with a database row linking the
 * document to the blob's storage id. Reading follows the row to the blob and deserializes it.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace Melsano.Signer.Site.Business.Repositories;
public class XmlNamespaceRepository
{
    private readonly AppDbContext dbContext;
    private readonly BlobStorage blobStorage;

    public XmlNamespaceRepository(AppDbContext dbContext, BlobStorage blobStorage) {
        this.dbContext = dbContext;
        this.blobStorage = blobStorage;
    }

    /// <summary>
    /// A document with no namespace row yields an empty list rather than null, and the blob store
    /// is not touched in that case.
    /// </summary>
    public async Task<List<XmlNamespaceModel>> SelectByDocumentIdAsync(Guid documentId) {
        var xmlNamespace = await dbContext.XmlNamespaces.FirstOrDefaultAsync(x => x.DocumentId == documentId);

        if (xmlNamespace == null) {
            return new List<XmlNamespaceModel>();
        }

        var content = await blobStorage.GetAsync(BlobStorageFolders.XmlNamespacesJson, xmlNamespace.StorageId);

        return JsonConvert.DeserializeObject<List<XmlNamespaceModel>>(System.Text.Encoding.UTF8.GetString(content));
    }

    public async Task CreateAsync(Guid documentId, List<XmlNamespaceModel> namespaces) {
        // Each call uses a fresh GUID as the blob name, so a blob is never overwritten.
        var storageId = Guid.NewGuid().ToString();
        var content = System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(namespaces));
        // The blob is uploaded right away, while the row is only staged in the context and is
        // written when the caller saves changes.
        await blobStorage.PutAsync(BlobStorageFolders.XmlNamespacesJson, storageId, content);
        dbContext.XmlNamespaces.Add(new XmlNamespace()
        {
            DocumentId = documentId,
            StorageId = storageId
        });
    }
}
