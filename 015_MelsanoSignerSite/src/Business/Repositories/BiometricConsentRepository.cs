using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore;

namespace Melsano.Signer.Site.Business.Repositories;

/// <summary>
/// Local copies of the biometric data consents given at the consent manager (GCC).
/// </summary>
public class BiometricConsentRepository
{
    private readonly AppDbContext dbContext;

    public BiometricConsentRepository(AppDbContext dbContext)
    {
        this.dbContext = dbContext;
    }

    /// <summary>
    /// The latest consent of the CPF for the use case and consenting company that is neither
    /// discarded nor expired; null when there is none.
    /// </summary>
    public Task<BiometricConsent?> SelectValidAsync(string cpf, string useCaseId, string? cnpjAnuente)
    {
        var now = DateTime.UtcNow;
        return dbContext.BiometricConsents
            .Where(c => !c.IsDeleted && c.Cpf == cpf && c.UseCaseId == useCaseId && c.AnuenteCnpj == cnpjAnuente && c.ExpiresAtUtc > now)
            .OrderByDescending(c => c.AnsweredAtUtc)
            .FirstOrDefaultAsync();
    }

    public async Task CreateAsync(BiometricConsent consent)
    {
        dbContext.BiometricConsents.Add(consent);
        await dbContext.SaveChangesAsync();
    }

    /// <summary>
    /// A consent no longer active at the consent manager stops counting; the row stays as a record.
    /// </summary>
    public async Task DiscardAsync(BiometricConsent consent)
    {
        consent.IsDeleted = true;
        await dbContext.SaveChangesAsync();
    }
}
