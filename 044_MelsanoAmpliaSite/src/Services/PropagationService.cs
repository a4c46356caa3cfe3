/*
 * Publishes CA material to blob storage under the root folder, naming each file after the
 * repository name. One method uploads the CA certificate as .cer and, for PKCS7 chain types, the
 * chain as .p7b. The other uploads the latest CRL as .crl, throwing if none exists. Cancellation
 * is checked between steps rather than passed to the calls themselves.
 */
using Melsano.Commons.BlobStorage;
using Melsano.Amplia.Site.Entities;

namespace Melsano.Amplia.Site.Services;


public class PropagationService {

    private readonly ICrlAccessor crlAccessor;
    private readonly IBlobStorageFactory blobStorageFactory;
    private readonly ICACertificateStore caCertStore;


    public PropagationService(ICrlAccessor crlAccessor, IBlobStorageFactory blobStorageFactory, ICACertificateStore caCertStore) {
        this.crlAccessor = crlAccessor;
        this.blobStorageFactory = blobStorageFactory;
        this.caCertStore = caCertStore;
    }


    public async Task PropagateCACertificateAsync(CA ca, string? blobStorageServiceName, CancellationToken ct) {
        // The service name picks which configured blob storage receives the files.
        var blobStorage = blobStorageFactory.GetBlobStorage(blobStorageServiceName);

        // CA certificate
        ct.ThrowIfCancellationRequested();
        var caCertBytes = await caCertStore.GetAsync(ca);
        await blobStorage.PutAsync(BlobStorageConstants.RootFolder, ca.RepositoryName + ".cer", caCertBytes);

        // CA certificate chain
        ct.ThrowIfCancellationRequested();
        // Other chain types get only the certificate file.
        if (ca.CertificateChainType == Api.CertificateChainTypes.PKCS7) {
            var caCertChainBytes = await caCertStore.GetChainAsync(ca);
            await blobStorage.PutAsync(BlobStorageConstants.RootFolder, ca.RepositoryName + ".p7b", caCertChainBytes);
        }
    }


    public async Task PropagateCrlAsync(string repositoryName, string? blobStorageServiceName, CancellationToken ct) {
        // A missing CRL fails before any storage is resolved or written.
        var crlBytes = await crlAccessor.GetAsync(repositoryName)
            ?? throw new Exception("No latest CRL found for name '" + repositoryName + "'");

        var blobStorage = blobStorageFactory.GetBlobStorage(blobStorageServiceName);
        ct.ThrowIfCancellationRequested();

        await blobStorage.PutAsync(BlobStorageConstants.RootFolder, repositoryName + ".crl", crlBytes);
    }

}
