/*
 * Stores a newly signed file as a CMS blob under a fresh GUID, then points the given
 * SignedDocument at that blob and stamps it with the current time.
 */
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Classes;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Business;

public class SignedDocumentService
{
    private readonly BlobStorage blobStorage;

    public SignedDocumentService(BlobStorage blobStorage)
    {
        this.blobStorage = blobStorage;
    }

    public async Task UpdateAsync(SignedDocument signedDocument, Stream signedFile)
    {
        var newId = Guid.NewGuid();
        await blobStorage.PutAndComputeDigestAsync(BlobStorageFolders.CMS, newId.ToString(), signedFile);
        // The entity is changed only in memory here; nothing in this method saves it.
        signedDocument.CMSStorageId = newId.ToString();
        signedDocument.Date = DateTimeOffset.Now;
    }
}
