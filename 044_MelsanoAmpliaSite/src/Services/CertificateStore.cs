/*
 * Stores and reads certificate bytes in blob storage, one blob per certificate in the certificates
 * folder, named by the certificate's Guid in string form. The extension methods let callers pass a
 * Certificate entity instead of its Id, or get the content decoded as a PKCertificate. All of them
 * route to the two interface methods that CertificateStore implements.
 */
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.Entities;
using Melsano.Commons.BlobStorage;
using Melsano.Pki;
using Certificate = Melsano.Amplia.Site.Entities.Certificate;

namespace Melsano.Amplia.Site.Services;


public static class CertificateStoreExtensions
{
    public static Task<byte[]> GetAsync(this ICertificateStore store, Certificate cert)
    {
        return store.GetAsync(cert.Id);
    }


    public static Task<PKCertificate> GetPKCertificateAsync(this ICertificateStore store, Certificate cert)
    {
        return store.GetPKCertificateAsync(cert.Id);
    }


    public static async Task<PKCertificate> GetPKCertificateAsync(this ICertificateStore store, Guid certId)
    {
        byte[] certContent = await store.GetAsync(certId);
        return PKCertificate.Decode(certContent);
    }


    public static Task<ContentInfo> PutAsync(this ICertificateStore store, Certificate cert, byte[] content)
    {
        return store.PutAsync(cert.Id, content);
    }
}


public class CertificateStore(BlobStorage blobStorage) : ICertificateStore
{
    public async Task<byte[]> GetAsync(Guid certId)
    {
        byte[] content = await blobStorage.GetAsync(BlobStorageFolders.Certificates, certId.ToString());

        return content;
    }


    public async Task<ContentInfo> PutAsync(Guid certId, byte[] content)
    {
        await blobStorage.PutAsync(BlobStorageFolders.Certificates, certId.ToString(), content);

        // The digest is computed only after the upload returns, so a failed upload throws before
        // any ContentInfo is built.
        string sha256 = Util.ComputeContentDigest(content);

        return new ContentInfo(content.Length, sha256);
    }
}
