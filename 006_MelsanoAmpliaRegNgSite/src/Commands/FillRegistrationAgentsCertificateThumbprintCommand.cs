/*
 * Fills the SHA-256 certificate thumbprint, as a hex string, for registration agents that have a
 * stored certificate but no thumbprint. GetQuery selects those agents as a BatchCommand override.
 * RunEntryAsync handles one agent: it loads the certificate bytes from blob storage, decodes them
 * with PKCertificate.Decode and sets CertificateThumbprint.
 */
using Melsano.Spa.Engine.Services;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.Commons.BlobStorage;
using Melsano.Pki;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Commands;
using PhoneNumbers;

namespace Melsano.AmpliaRegNg.Site.Commands;

[Command("fill-registration-agents-certificate-thumbprint",
        """
        Fill registration agents certificate thumbprint command, optional args --batchsize X --logfrequency Y
        """)]
public class FillRegistrationAgentsCertificateThumbprintCommand : BatchCommand<RegistrationAgent>
{
    private readonly BlobStorage blobStorage;

    public FillRegistrationAgentsCertificateThumbprintCommand(AppDbContext dbContext, BlobStorage blobStorage) : base(dbContext)
    {
        this.blobStorage = blobStorage;
    }

    /// <summary>
    /// An agent matches only while its thumbprint is null or empty.
    /// </summary>
    protected override IQueryable<RegistrationAgent> GetQuery()
    {
        return DbContext.RegistrationAgents
            .Where(ra => ra.CertificateBlobId.HasValue && string.IsNullOrEmpty(ra.CertificateThumbprint));
    }

    protected override async Task RunEntryAsync(RegistrationAgent entity)
    {
        // Relies on the blob id being set, which GetQuery requires.
        var certData = await blobStorage.GetAsync(BlobStorageFolders.RegistrationAgentsCertificates, entity.CertificateBlobId!.Value);

        var cert = PKCertificate.Decode(certData);

        entity.CertificateThumbprint = EngineUtil.ConvertToHexString(cert.ThumbprintSHA256);
    }
}
