/*
 * Finds and opens the files behind a signature subject, which may be an uploaded file, a stored
 * document, an existing signature's document, or a set of data hashes. Data-hash subjects have no
 * file, so every method here throws InvalidOperationException for them.
 */
using Melsano.Commons.BlobStorage;
using Melsano.TelreTo.Site.Classes;

namespace Melsano.TelreTo.Site.Services;

public class SignatureSubjectResolver
{
    private readonly BlobStorage blobStorage;
    private readonly FileResolver fileResolver;

    public SignatureSubjectResolver(BlobStorage blobStorage, FileResolver fileResolver)
    {
        this.blobStorage = blobStorage;
        this.fileResolver = fileResolver;
    }

    /// <summary>
    /// Document and Signature subjects both map to the original-files folder keyed by a document
    /// id; for a Signature subject that is the signature's DocumentId.
    /// </summary>
    public (BlobStorageFolders, string) GetOriginalBlobReference(SignatureSubject subject)
    {
        return subject.Type switch
        {
            SignatureSubjectTypes.File => fileResolver.GetLocalBlobReference(subject.File!),
            SignatureSubjectTypes.Document => (BlobStorageFolders.OriginalFiles, subject.Document!.Id.ToString()),
            SignatureSubjectTypes.Signature => (BlobStorageFolders.OriginalFiles, subject.Signature!.DocumentId.ToString()),
            SignatureSubjectTypes.DataHashes => throw new InvalidOperationException(),
            _ => throw new NotSupportedException($"Unsupported signature subject type: {subject.Type}")
        };
    }

    public async Task<Stream> OpenReadOriginalFileAsync(SignatureSubject subject)
    {
        if (subject.Type == SignatureSubjectTypes.File)
            return await fileResolver.OpenReadAsync(subject.File!);

        var (folder, id) = GetOriginalBlobReference(subject);
        return await blobStorage.OpenReadAsync(folder, id);
    }

    /// <summary>
    /// Picks the content in this order: a prepared PDF, then the uploaded file, then the document's
    /// last signed file, then its marked file, then the original. For example, an already signed
    /// document is read from SignedFiles under its LastSignatureId.
    /// </summary>
    public async Task<Stream> OpenReadToSignFileAsync(SignatureSubject subject)
    {
        if (subject.Type == SignatureSubjectTypes.DataHashes)
            throw new InvalidOperationException();

        // Is there a prepared PDF?
        if (subject.PreparedPdfBlobId is not null)
            return await blobStorage.OpenReadAsync(BlobStorageFolders.PreparedPdfs, subject.PreparedPdfBlobId.Value);

        if (subject.Type == SignatureSubjectTypes.File)
            return await fileResolver.OpenReadAsync(subject.File!);

        if (subject.DocumentOrSignatureDocument.IsSigned)
            return await blobStorage.OpenReadAsync(BlobStorageFolders.SignedFiles, subject.DocumentOrSignatureDocument.LastSignatureId!.Value);

        if (subject.DocumentOrSignatureDocument.HasMarkedFile)
            return await blobStorage.OpenReadAsync(BlobStorageFolders.MarkedFiles, subject.DocumentOrSignatureDocument.Id);

        return await blobStorage.OpenReadAsync(BlobStorageFolders.OriginalFiles, subject.DocumentOrSignatureDocument.Id);
    }
}
