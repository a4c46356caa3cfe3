/*
 * Reads and writes certificate records and their pairings with users and devices through the
 * shared AppDbContext. Writes take a saveChanges flag, so a caller can stage several changes and
 * commit them with one SaveChangesAsync. Lookups come in pairs: the plain form returns null or an
 * empty list when nothing matches, and the "Required" form turns null into an API exception with a
 * not-found error code. The private select helpers give every query a common starting point, and
 * the paired-row helpers eagerly load the linked User or Device.
 */
using Melsano.Psc.Api;
using Melsano.Psc.Api.Certificates;
using Melsano.Psc.Site.Entities;
using Melsano.Psc.Site.Services;
using Microsoft.EntityFrameworkCore;
using Melsano.Pki;
using Melsano.Spa.Api;
using RT.Comb;
using Melsano.Spa.Engine;
using Certificate = Melsano.Psc.Site.Entities.Certificate;


namespace Melsano.Psc.Site.Business.Repositories;

public class CertificateRepository
{
    private readonly AppDbContext dbContext;
    private readonly ExceptionBuilder exception;
    private readonly BlobStorage blobStorage;
    private readonly ICombProvider combProvider;
    private readonly ModelConverter mc;

    public CertificateRepository(AppDbContext dbContext,
        ExceptionBuilder exception,
        BlobStorage blobStorage,
        ICombProvider combProvider,
        ModelConverter mc)
    {
        this.dbContext = dbContext;
        this.exception = exception;
        this.blobStorage = blobStorage;
        this.combProvider = combProvider;
        this.mc = mc;
    }

    /// <summary>
    /// Builds the row from two sources: names, identifier, type and id come from the managed
    /// certificate, while issuer, thumbprint, serial number and validity dates are read from its
    /// decoded content. The Id is a COMB Guid from RT.Comb, and the thumbprint is the Base64 form
    /// of the SHA-256 hash. With saveChanges false, the entity is only added to the context and is
    /// written by the caller's next SaveChangesAsync.
    /// </summary>
    public async Task<Certificate> CreateAsync(Amplia.Client.CertificateManagement.ManagedCertificate managedCert, string orderNumber, bool saveChanges = true)
    {
        var pkCert = PKCertificate.Decode(managedCert.CertificateContent);

        var cert = new Certificate
        {
            Id = combProvider.Create(),
            SubjectName = managedCert.SubjectDisplayName,
            SubjectIdentifier = managedCert.SubjectIdentifier,
            CertificateAuthority = pkCert.IssuerDisplayName,
            Thumbprint = Convert.ToBase64String(pkCert.ThumbprintSHA256),
            SerialNumber = pkCert.SerialNumber.ToString(),
            ValidityStartDate = pkCert.ValidityStart,
            ValidityEndDate = pkCert.ValidityEnd,
            ManagedCertificateId = managedCert.Id,
            OrderNumber = orderNumber,
            CertificateType = managedCert.CertificateType
        };
        dbContext.Certificates.Add(cert);

        if (saveChanges)
            await dbContext.SaveChangesAsync();

        return cert;
    }

    /// <summary>
    /// Adds usageCount to the running total. For example, 5 prior uses plus a usageCount of 3
    /// stores 8. LastUsedDate is stamped with the server's local time and offset.
    /// </summary>
    public async Task<Certificate> IncrementCertificateUsageAsync(Certificate certificate, int usageCount, bool saveChanges = true)
    {
        certificate.TotalUses += usageCount;
        certificate.LastUsedDate = DateTimeOffset.Now;

        if (saveChanges)
            await dbContext.SaveChangesAsync();

        return certificate;
    }

    public async Task MarkKeyDeletedAsync(Certificate certificate, bool saveChanges = true)
    {
        certificate.IsKeyDeleted = true;
        // Uses the PairedDevices navigation when it is loaded, and queries the pairings only when
        // it is null. A loaded but empty collection therefore removes nothing.
        var pairedDevices = certificate.PairedDevices ?? await SelectCertificatePairedDevicesAsync(certificate.Id);

        // Only the pairing rows are removed here, not the devices themselves; the removal reaches
        // the database on the next save.
        dbContext.RemoveRange(pairedDevices);

        if (saveChanges)
            await dbContext.SaveChangesAsync();
    }



    private IQueryable<Certificate> selectCertificates()
    {
        var query = dbContext.Certificates.AsQueryable();

        return query;
    }

    /// <summary>
    /// Eagerly loads the User behind each pairing, so results from
    /// SelectCertificatePairedUsersAsync carry it.
    /// </summary>
    private IQueryable<PairedUser> selectPairedUsers()
    {
        var query = dbContext.PairedUsers
            .Include(pu => pu.User)
            .AsQueryable();

        return query;
    }

    /// <summary>
    /// Eagerly loads the Device behind each pairing; the fallback query in MarkKeyDeletedAsync also
    /// goes through this helper.
    /// </summary>
    private IQueryable<PairedDevice> selectPairedDevices()
    {
        var query = dbContext.PairedDevices
            .Include(pd => pd.Device)
            .AsQueryable();

        return query;
    }




    public async Task<Certificate> SelectByIdAsync(Guid id)
    {
        var query = selectCertificates()
            .Where(c => c.Id == id);

        var certificate = await query.FirstOrDefaultAsync();

        return certificate;
    }

    public async Task<Certificate> SelectByIdRequiredAsync(Guid id)
    {
        var certificate = await SelectByIdAsync(id);

        return certificate ?? throw exception.Api(ErrorCodes.CertificateNotFound);
    }

    /// <summary>
    /// Any string that Guid.TryParse accepts is treated as a certificate Id, and everything else as
    /// an order number. An order number written in Guid form could therefore only be found through
    /// SelectByOrderNumberAsync.
    /// </summary>
    public Task<Certificate> SelectByIdentifierAsync(string identifier)
    {
        if (Guid.TryParse(identifier, out var id))
            return SelectByIdAsync(id);
        else
            return SelectByOrderNumberAsync(identifier);
    }

    public async Task<Certificate> SelectByIdentifierRequiredAsync(string identifier)
    {
        var certificate = await SelectByIdentifierAsync(identifier);

        return certificate ?? throw exception.Api(ErrorCodes.CertificateNotFound);
    }

    public async Task<Certificate> SelectByOrderNumberAsync(string orderNumber)
    {
        var query = selectCertificates()
            .Where(c => c.NormalizedOrderNumber == orderNumber.DbNormalize());

        var certificate = await query.FirstOrDefaultAsync();

        return certificate;
    }

    public async Task<Certificate> SelectByOrderNumberRequiredAsync(string orderNumber)
    {
        var certificate = await SelectByOrderNumberAsync(orderNumber);

        return certificate ?? throw exception.Api(ErrorCodes.CertificateByOrderNumberNotFound);
    }

    public async Task<List<Certificate>> SelectByIdentifierAsync(string identifier, IdentifierTypes identifierType)
    {
        // Every type except UserId resolves through the normalized subject identifier. UserId uses
        // Guid.Parse, which throws FormatException on a non-Guid string, and an enum value not
        // listed here throws NotSupportedException.
        switch (identifierType)
        {
            case IdentifierTypes.Unknown:
                return await SelectBySubjectIdentifierAsync(identifier);
            case IdentifierTypes.Cpf:
                return await SelectBySubjectIdentifierAsync(identifier);
            case IdentifierTypes.Cnpj:
                return await SelectBySubjectIdentifierAsync(identifier);
            case IdentifierTypes.Email:
                return await SelectBySubjectIdentifierAsync(identifier);
            case IdentifierTypes.Phone:
                return await SelectBySubjectIdentifierAsync(identifier);
            case IdentifierTypes.UserId:
                return await SelectByPairedUserAsync(Guid.Parse(identifier));
            default:
                throw new NotSupportedException($"Unsupported identifier type: {identifierType}");
        }
    }

    public async Task<List<Certificate>> SelectBySubjectIdentifierAsync(string identifier)
    {
        var query = selectCertificates()
            .Where(c => c.NormalizedSubjectIdentifier == identifier.DbNormalize());

        return await query.ToListAsync();
    }

    public async Task<List<Certificate>> SelectByPairedUserAsync(Guid userId)
    {
        var query = selectCertificates()
            .Include(c => c.PairedUsers)
            .Where(c => c.PairedUsers.Any(p => p.UserId == userId));

        return await query.ToListAsync();
    }

    public async Task<Certificate> SelectByManagedCertificateIdAsync(Guid managedCertificateId)
    {
        var query = selectCertificates()
            .Where(c => c.ManagedCertificateId == managedCertificateId);

        return await query.FirstOrDefaultAsync();
    }

    public async Task<Certificate> SelectByManagedCertificateIdRequiredAsync(Guid managedCertificateId)
    {
        var cert = await SelectByManagedCertificateIdAsync(managedCertificateId);

        return cert ?? throw exception.Api(ErrorCodes.CertificateNotFound);
    }

    public async Task<List<Certificate>> SelectPairedWithUserByUserIdAsync(Guid userId)
    {
        // Loads both device and user pairings plus each paired User, giving the caller the full
        // pairing picture of every certificate this user is paired with.
        var query = selectCertificates()
            .Include(c => c.PairedDevices)
            .Include(c => c.PairedUsers)
                .ThenInclude(p => p.User)
            .Where(c => c.PairedUsers.Any(p => p.UserId == userId));

        return await query.ToListAsync();
    }

    public async Task<List<PairedUser>> SelectCertificatePairedUsersAsync(Guid certificateId)
    {
        var query = selectPairedUsers()
            .Where(pu => pu.CertificateId == certificateId);

        return await query.ToListAsync();
    }

    public async Task<List<PairedDevice>> SelectCertificatePairedDevicesAsync(Guid certificateId)
    {
        var query = selectPairedDevices()
            .Where(pd => pd.CertificateId == certificateId);

        return await query.ToListAsync();
    }

    public async Task<PairedDevice> SelectCertificatePairedDeviceAsync(Guid certificateId, Guid deviceId)
    {
        // The two Where calls combine with AND, so a result needs the pair of certificate and
        // device; otherwise null.
        var query = selectPairedDevices()
            .Where(pd => pd.CertificateId == certificateId)
            .Where(pd => pd.DeviceId == deviceId);

        return await query.FirstOrDefaultAsync();
    }

    public async Task<PaginatedSearchResponse<CertificateSummary>> SelectPaginatedAsync(PaginatedSearchParams searchParams)
    {
        var query = selectCertificates();

        if (!string.IsNullOrEmpty(searchParams.Q))
        {
            // The text filter is a substring match on any of three columns; an empty or null Q
            // skips filtering entirely.
            query = query.Where(c => 
                c.OrderNumber.Contains(searchParams.Q) || 
                c.SubjectIdentifier.Contains(searchParams.Q) ||
                c.SubjectName.Contains(searchParams.Q));
        }

        if (searchParams.Order == PaginationOrders.Desc)
            query = query.OrderByDescending(c => c.ValidityStartDateUtc);
        else
            query = query.OrderBy(c => c.ValidityStartDateUtc);

        // Counted after filtering and ordering but before Skip/Take, so the count is the full
        // match total. For example, 45 matches with Offset 20 and Limit 10 return items 21 to 30
        // with a count of 45.
        var count = await query.CountAsync();

        var certificates = await query
            .Skip(searchParams.Offset)
            .Take(searchParams.Limit)
            .ToListAsync();

        // Rows are loaded first, then converted to summaries in memory by the ModelConverter.
        var summaries = certificates
            .Select(c => mc.ToSummary(c));

        return new PaginatedSearchResponse<CertificateSummary>(summaries, count);
    }
}
