/*
 * Loads pending signatures by id and records a completed signature on one. The completing update
 * writes through the CertificateNotification navigation, which only the certificate-including
 * query here loads.
 */
using System;
using System.Threading.Tasks;
using Melsano.Psc.Api;
using Melsano.Psc.Api.Signatures;
using System.Linq;
using Melsano.Psc.Site.Entities;
using Melsano.Psc.Site.Services;
using Microsoft.EntityFrameworkCore;

namespace Melsano.Psc.Site.Business.Repositories;

public class PendingSignatureRepository
{
	private readonly AppDbContext dbContext;
	private readonly ExceptionBuilder exception;

	public PendingSignatureRepository(AppDbContext dbContext, ExceptionBuilder exception) {
		this.dbContext = dbContext;
		this.exception = exception;
    }

    /// <summary>
    /// Decodes the base64 signature, stamps the current time and marks the linked certificate
    /// notification Signed. Malformed base64 makes Convert.FromBase64String throw FormatException,
    /// and the CertificateNotification navigation must already be loaded.
    /// </summary>
    public async Task UpdateCompletedPendingSignatureAsync(PendingSignature pendingSignature, SignatureModel signatureModel, bool saveChanges = true)
    {
    	pendingSignature.Signature = Convert.FromBase64String(signatureModel.SignatureRaw);
    	pendingSignature.SignatureDate = DateTimeOffset.Now;
    	pendingSignature.CertificateNotification.Status = CertificateNotificationStatus.Signed;

    	if (saveChanges) {
    		await dbContext.SaveChangesAsync();
    	}
	}

	/// <summary>
	/// Shared base query for both lookups.
	/// </summary>
	private IQueryable<PendingSignature> selectPendingSignatures() {
		return dbContext.PendingSignatures
            .AsQueryable();
	}

    /// <summary>
    /// Returns null when absent and loads no navigations.
    /// </summary>
    public async Task<PendingSignature?> SelectByIdAsync(Guid id)
    {
        var pendingSignature = await selectPendingSignatures()
            .FirstOrDefaultAsync(cn => cn.Id == id);
        
        return pendingSignature;
    }

    public async Task<PendingSignature> SelectByIdWithCertificateRequiredAsync(Guid id)
    {
        var pendingSignature = await selectPendingSignatures()
        	.Include(ps => ps.CertificateNotification)
        	.ThenInclude(cn => cn.Certificate)
            .FirstOrDefaultAsync(cn => cn.Id == id);
        
        // Throws PendingSignatureNotFound instead of returning null.
        if (pendingSignature == null)
            throw exception.Api(ErrorCodes.PendingSignatureNotFound);
        
        return pendingSignature;
    }

}
