using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Api.CertificateTypes;
using Melsano.Spa.Engine;
using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore;

namespace Melsano.AmpliaRegNg.Site.Business.Repositories;

/// <summary>
/// Repository class for certificate type.
/// </summary>
public class CertificateTypeRepository
{
    private readonly AppDbContext dbContext;

    /// <summary>
    /// Creates a new repository instance for certitpe type.
    /// </summary>
    public CertificateTypeRepository(AppDbContext dbContext)
    {
        this.dbContext = dbContext;
    }

    /// <summary>
    /// This is the base query for every lookup. The code lookups compare NormalizedCode with
    /// code.DbNormalize() within one certification authority. They order enabled types before
    /// disabled ones, so when both match a code, the enabled one is returned.
    /// </summary>
    private IQueryable<CertificateType> getSimpleTypes()
        => dbContext.CertificateTypes;
    
    /// <summary>
    /// Loads the certification authority and each allowed holder type together with its HolderType.
    /// </summary>
    private IQueryable<CertificateType> getFullTypes()
        => getSimpleTypes()
            .Include(t => t.CertificationAuthority)
            .Include(t => t.AllowedHolderTypes)
            .ThenInclude(aht => aht.HolderType);

    /// <summary>
    /// Select by ID, simple (no relations loaded), or null.
    /// </summary>
    public Task<CertificateType> SelectSimpleByIdAsync(Guid id)
        => getSimpleTypes().Where(t => t.Id == id).FirstOrDefaultAsync();
    
    /// <summary>
    /// Select by ID, simple (no relations loaded), or throw exception.
    /// </summary>
    public async Task<CertificateType> SelectSimpleByIdRequiredAsync(Guid id)
    {
        // Throws a plain Exception rather than an ApiException when no row matches.
        return await getSimpleTypes().Where(t => t.Id == id).FirstOrDefaultAsync() ?? 
               throw new Exception($"Certificate type not found: {id}");
    }

    /// <summary>
    /// Select by ID, full (all relations loaded), or null.
    /// </summary>
    public Task<CertificateType?> SelectFullByIdAsync(Guid id)
        => getFullTypes().Where(t => t.Id == id).FirstOrDefaultAsync();

    /// <summary>
    /// Select by code, simple (no relations loaded), or null.
    /// </summary>
    public Task<CertificateType?> SelectSimpleByCodeAsync(string code, Guid certificationAuthorityId)
        => getSimpleTypes()
            .Where(t => t.CertificationAuthorityId == certificationAuthorityId && t.NormalizedCode == code.DbNormalize())
            .OrderBy(t => t.IsDisabled ? 1 : 0)
            .FirstOrDefaultAsync();
    
    /// <summary>
    /// Select by code, full (all relations loaded), or null.
    /// </summary>
    public Task<CertificateType?> SelectFullByCodeAsync(string code, Guid certificationAuthorityId)
        => getFullTypes()
            .Where(t => t.CertificationAuthorityId == certificationAuthorityId && t.NormalizedCode == code.DbNormalize())
            .OrderBy(t => t.IsDisabled ? 1 : 0)
            .FirstOrDefaultAsync();
    
    /// <summary>
    /// Select by ID, full (all relations loaded), or throw exception.
    /// </summary>
    public async Task<CertificateType> SelectFullByIdRequiredAsync(Guid id)
         => await SelectFullByIdAsync(id) ?? throw new Exception($"Certificate type not found: {id}");

    /// <summary>
    /// Select by certification authority narrowed by the list's name part, key media, code and disabled state
    /// (disabled types only when asked for).
    /// </summary>
    public Task<List<CertificateType>> SelectByCAIdAsync(Guid caId, CertificateTypeListParameters searchParams)
    {
        var q = getSimpleTypes()
            .Where(t => t.CertificationAuthorityId == caId && t.IsDisabled == (searchParams.IsDisabled ?? false));
        if (!string.IsNullOrEmpty(searchParams.Name))
        {
            var name = searchParams.Name.DbNormalize();
            q = q.Where(t => t.NormalizedName.Contains(name));
        }
        if (searchParams.KeyMediaType.HasValue)
        {
            var keyMediaTypeCode = EnumEncoding.GetCode(searchParams.KeyMediaType.Value);
            q = q.Where(t => t.KeyMediaTypeCode == keyMediaTypeCode);
        }
        if (!string.IsNullOrEmpty(searchParams.Code))
            q = q.Where(t => t.Code == searchParams.Code);
        return q.OrderBy(t => t.NormalizedName).ToListAsync();
    }

    /// <summary>
    /// Select by certification authority, with simple certificate types (no relations loaded).
    /// </summary>
    public Task<List<CertificateType>> SelectByCAIdAsync(Guid caId, bool includeDisabled)
    {
        var q = getSimpleTypes()
            .Where(t => t.CertificationAuthorityId == caId);
        // Disabled types are left out unless includeDisabled is true.
        if (!includeDisabled)
        {
            q = q.Where(t => !t.IsDisabled);
        }

        // Ordered by NormalizedName so callers get a stable order.
        return q.OrderBy(t => t.NormalizedName).ToListAsync();
    }
}
