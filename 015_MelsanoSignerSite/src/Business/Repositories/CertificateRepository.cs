/*
 * Stores and queries signing certificates and their links to users. Reads go through two base
 * queries, one over certificates and one over user links that also loads the linked certificate
 * and signature image. The list methods share one builder for search term and expiry window.
 * Creation deduplicates a parsed certificate by its SHA-256 thumbprint, fills holder and company
 * fields through an identifier handler inferred from the certificate, and optionally links it to a
 * user before saving.
 */
using Melsano.Amplia.Client;
using Melsano.Pki;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Certificates;
using Melsano.Signer.Site.Business.Util;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Services.IdentifierHandlers;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Entities;
using Microsoft.EntityFrameworkCore;
using RT.Comb;
using System.Security.Cryptography;
using Certificate = Melsano.Signer.Site.Entities.Certificate;
using RemoteCertificate = Melsano.Amplia.Client.Certificate;

namespace Melsano.Signer.Site.Business.Repositories;

public class CertificateRepository
{
    private readonly ModelConverter mc;
    private readonly AppDbContext dbContext;
    private readonly ExceptionBuilder exception;
    private readonly IdentifierHandlerProvider identifierHandlerProvider;
    private readonly ICombProvider combProvider;

    public CertificateRepository(
        ModelConverter mc,
        AppDbContext dbContext,
        ExceptionBuilder exception,
        IdentifierHandlerProvider identifierHandlerProvider,
        ICombProvider combProvider) =>
        (this.mc, this.dbContext, this.exception, this.identifierHandlerProvider, this.combProvider) =
        (mc, dbContext, exception, identifierHandlerProvider, combProvider);

    #region Private SELECT methods

    private IQueryable<Certificate> selectCertificates() => dbContext.Certificates;

    /// <summary>
    /// Every user-link read loads the linked Certificate and SignatureImage with the row, so
    /// callers can use both navigations without further queries.
    /// </summary>
    private IQueryable<CertificateUser> selectCertificateUsers()
    {
        return dbContext.CertificateUsers
                        .Include(c => c.SignatureImage)
                        .Include(cu => cu.Certificate);
    }

    #endregion

    #region Public SELECT methods

    /// <summary>
    /// Returns null when absent, unlike SelectByIdAsync; to match, the thumbprint must be in the
    /// Base64 SHA-256 form that CreateAsync writes.
    /// </summary>
    public async Task<Certificate?> SelectByThumbprintAsync(string thumbprint)
    {
        var result = await this.selectCertificates()
                               .FirstOrDefaultAsync(c => c.Thumbprint == thumbprint);

        return result;
    }

    public async Task<CertificateUser?> SelectByThumbprintUserAsync(string thumbprint, User user)
    {
        var certUser = await this.selectCertificateUsers()
                                 .FirstOrDefaultAsync(cu => cu.Certificate.Thumbprint == thumbprint
                                                            && cu.UserId == user.Id);

        return certUser;
    }

    public async Task<Certificate> SelectByIdAsync(Guid id)
    {
        Certificate? cert = await this.selectCertificates().FirstOrDefaultAsync(c => c.Id == id);
        return cert ?? throw exception.Api(ErrorCodes.CERTIFICATE_ID_NOT_FOUND, new { Id = id });
    }

    /// <summary>
    /// Only links owned by the given user match, so a certificate that exists but is not linked to
    /// this user gives the same not-found error as an unknown id.
    /// </summary>
    public async Task<CertificateUser> SelectByIdUserAsync(Guid id, User user)
    {
        var cert = await this.selectCertificateUsers()
                             .FirstOrDefaultAsync(cu => cu.Certificate.Id == id && cu.UserId == user.Id);

        return cert ?? throw exception.Api(ErrorCodes.CERTIFICATE_ID_NOT_FOUND, new { Id = id });
    }

    #endregion

    #region Public LIST methods

    public async Task<List<CertificateUser>> SelectByUserAsync(User user)
    {
        var result = await this.selectCertificateUsers()
                               .Where(cu => cu.UserId == user.Id)
                               .OrderByDescending(cu => cu.Certificate.ValidityStartDate)
                               .ToListAsync();

        return result;
    }

    public async Task<List<CertificateUser>> SelectByUserHsmNotExpiredAsync(User user)
    {
        // The current UTC time is taken once, so every row is compared against the same instant.
        // Only certificates with an HSM key whose validity ends strictly after that instant are
        // kept, newest validity start first.
        DateTime now = DateTimeOffset.Now.UtcDateTime;
        var result = await this.selectCertificateUsers()
                               .Where(cu => cu.UserId == user.Id
                                            && cu.Certificate.HsmKeyId != null
                                            && cu.Certificate.ValidityEndDate > now)
                               .OrderByDescending(cu => cu.Certificate.ValidityStartDate)
                               .ToListAsync();

        return result;
    }

    public async Task<PaginatedSearchResponse<CertificateModel>> ListAsync(
        PaginatedSearchParams searchParams,
        CertificateFilter? filter)
    {
        var query = buildFilteredCertificateQuery(searchParams.Q, filter);
        // The sort direction comes from searchParams.Order. The total is counted before paging, so
        // it reflects all filtered rows and not just the returned page.
        query = query.OrderBy(c => c.LastUsedDate, searchParams.Order);

        var totalItems = await query.CountAsync();
        List<Certificate> items = await query
            .Skip(searchParams.Offset)
            .Take(searchParams.Limit)
            .ToListAsync();

        var listItems = items.Select(i => mc.ToModel(i));
        return new PaginatedSearchResponse<CertificateModel>(listItems, totalItems);
    }

    public async Task<IEnumerable<CertificateDto>> ListAsync(
        string? searchTerm,
        CertificateFilter? filter)
    {
        var baseQuery = buildFilteredCertificateQuery(searchTerm, filter);

        // Unpaged variant: the projection fetches only the listed columns into DTOs, and
        // AsNoTracking keeps them out of the change tracker. No ordering is applied, so row order
        // is not fixed.
        var items = await baseQuery
            .Select(cert => new CertificateDto
            {
                Id = cert.Id,
                TotalUses = cert.TotalUses,
                CertificateAuthority = cert.CertificateAuthority,
                HolderIdentifier = cert.HolderIdentifier,
                HolderName = cert.HolderName,
                LastUsedDate = cert.LastUsedDate,
                ValidityStartDate = cert.ValidityStartDate,
                ValidityEndDate = cert.ValidityEndDate,
                IdentifierType = cert.IdentifierType,
            })
            .AsNoTracking()
            .ToListAsync();

        return items;
    }

    private IQueryable<Certificate> buildFilteredCertificateQuery(
        string? searchTerm,
        CertificateFilter? filter)
    {
        var query = this.selectCertificates();
        // A null, empty or whitespace-only term skips searching and keeps every certificate.
        if (!string.IsNullOrWhiteSpace(searchTerm))
            query = query.WithSearchTerm(searchTerm);

        return applyCertificateFilter(query, filter);
    }

    private static IQueryable<Certificate> applyCertificateFilter(
        IQueryable<Certificate> query,
        CertificateFilter? filter)
    {
        // A null filter or any other value returns the query unchanged. The bounds are strict, and
        // NextDay and NextWeek both exclude expired certificates and overlap; e.g. a certificate
        // ending in 30 hours matches NextWeek but not NextDay.
        return filter switch
        {
            CertificateFilter.Overdue => query.Where(c => c.ValidityEndDate < DateTime.UtcNow),
            CertificateFilter.NextDay => query.Where(c =>
                c.ValidityEndDate > DateTime.UtcNow &&
                c.ValidityEndDate < DateTime.UtcNow.AddDays(1)),
            CertificateFilter.NextWeek => query.Where(c =>
                c.ValidityEndDate > DateTime.UtcNow &&
                c.ValidityEndDate < DateTime.UtcNow.AddDays(7)),
            _ => query
        };
    }

    #endregion

    #region Public CREATE methods

    public async Task<Certificate> CreateAsync(
        RemoteCertificate cert,
        User? user,
        string? hsmKeyId = null,
        string? hsmUserId = null,
        bool saveChanges = true,
        string? storageId = null)
    {
        // Decodes the remote certificate's content and records it with the LegalAmplia source;
        // every other argument is passed through unchanged.
        var pkCert = CertificateUtilities.DecodePKCertificateExternal(cert.Content, exception);
        var result = await CreateAsync(pkCert, user, CertificateSources.LegalAmplia, hsmKeyId, hsmUserId, saveChanges, storageId);

        return result;
    }

    public async Task<Certificate> CreateAsync(
        PKCertificate pkCert,
        User? user,
        CertificateSources source,
        string? hsmKeyId = null,
        string? hsmUserId = null,
        bool saveChanges = true,
        string? storageId = null)
    {
        // The Base64 SHA-256 thumbprint is the dedup key. An existing row is reused as is, and
        // hsmKeyId, hsmUserId, storageId and source are not applied to it. The lookup queries the
        // database, so with saveChanges false a second call for the same certificate before saving
        // does not see the first.
        var thumbprint = Convert.ToBase64String(pkCert.ThumbprintSHA256);
        Certificate? certificate = await this.SelectByThumbprintAsync(thumbprint);
        if (certificate == null)
        {
            // The inferred handler supplies the holder identifier, its type, and the company
            // identifier and name set just below.
            var idType = identifierHandlerProvider.InferFromCertificate(pkCert);
            certificate = new Certificate
            {
                Id = combProvider.Create(),
                HolderName = pkCert.PkiBrazil?.Responsavel ?? pkCert.SubjectDisplayName,
                HolderIdentifier = idType.GetIdentifierFromPkCertificate(pkCert),
                CertificateAuthority = pkCert.IssuerDisplayName,
                Thumbprint = thumbprint,
                SerialNumber = pkCert.SerialNumber.ToString(),
                ValidityStartDate = pkCert.ValidityStart,
                ValidityEndDate = pkCert.ValidityEnd,
                HsmKeyId = hsmKeyId,
                HsmUserId = hsmUserId,
                StorageId = storageId,
                Source = source,
                IdentifierType = idType.Type
            };
            (certificate.CompanyIdentifier, certificate.CompanyName) = idType.GetCompanyInfoFromPkCertificate(pkCert);

            dbContext.Certificates.Add(certificate);
        }

        // Each call with a non-null user adds one CertificateUser row, whether the certificate was
        // found or just created.
        if (user != null)
        {
            var certUser = new CertificateUser
            {
                Id = combProvider.Create(),
                User = user,
                Certificate = certificate
            };

            dbContext.CertificateUsers.Add(certUser);
        }

        // With saveChanges false the new rows are only tracked; they persist when the caller later
        // saves the same context, so several creations can commit together.
        if (saveChanges)
            await dbContext.SaveChangesAsync();

        return certificate;
    }

    #endregion
}
