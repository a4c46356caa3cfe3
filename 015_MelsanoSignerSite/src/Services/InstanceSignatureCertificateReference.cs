/*
 * Immutable record naming where the instance signature certificate is held: its source kind, blob
 * folder and blob name.
 */
namespace Melsano.Signer.Site.Services;

using Classes;
using Melsano.Signer.Api;

public record InstanceSignatureCertificateReference (
    InstanceSignatureCertificateSources Source,
    BlobStorageFolders BlobFolder,
    string BlobName
);
