using Melsano.Pki;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Services.Hsm;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using ErrorCodes = Melsano.Signer.Api.ErrorCodes;
using Certificate = Melsano.Signer.Site.Entities.Certificate;

namespace Melsano.Signer.Site.Business;

/// <summary>
/// Certificates whose keys the HSM keeps: their content, their key under the user's PIN, their use count.
/// </summary>
public class CertificateService
{
    private readonly AppDbContext dbContext;
    private readonly BlobStorage blobStorage;
    private readonly IHsmService hsmService;
    private readonly ExceptionBuilder exception;

    public CertificateService(AppDbContext dbContext, BlobStorage blobStorage, IHsmService hsmService, ExceptionBuilder exception)
    {
        this.dbContext = dbContext;
        this.blobStorage = blobStorage;
        this.hsmService = hsmService;
        this.exception = exception;
    }

    /// <summary>
    /// The certificate's encoded content: kept in its row, else in the certificates blob folder.
    /// </summary>
    public async Task<byte[]> GetHsmCertificateContentAsync(Certificate certificate)
    {
        if (certificate.Content != null)
            return certificate.Content;
        if (string.IsNullOrEmpty(certificate.StorageId))
            throw exception.Api(ErrorCodes.E0090_CertificateIsNotHsm);
        return await blobStorage.GetAsync(BlobStorageFolders.Certificates, certificate.StorageId);
    }

    /// <summary>
    /// The certificate's HSM key, used under its HSM user and the PIN the signer gives.
    /// </summary>
    public IPrivateKey GetHsmPrivateKey(Certificate certificate, string pin)
        => new HsmPrivateKey(hsmService, new AuthenticationParameters { UserId = certificate.HsmUserId, Pin = pin }, new KeyParameters { KeyId = certificate.HsmKeyId });

    /// <summary>
    /// Counts one more signature with the certificate and when it was made.
    /// </summary>
    public async Task IncrementCertificateUseAsync(Guid certificateId)
    {
        var certificate = await dbContext.Certificates.FirstAsync(c => c.Id == certificateId);
        certificate.TotalUses++;
        certificate.LastUsedDate = DateTimeOffset.Now;
        await dbContext.SaveChangesAsync();
    }
}
