/*
 * Reads and changes users and their certificate pairings through the shared AppDbContext. The
 * methods that take saveChanges let a caller stage several changes and commit them together with
 * one later SaveChangesAsync. The select methods eager-load related collections with Include, so
 * callers can read them without further loading. The account queries turn entities into API models
 * through the ModelConverter.
 */
using Melsano.Psc.Api;
using Melsano.Psc.Api.Accounts;
using Melsano.Psc.Site.Entities;
using Melsano.Psc.Site.Services;
using Melsano.Spa.Api;
using Microsoft.EntityFrameworkCore;
using static Melsano.Psc.Api.ErrorCodes;

namespace Melsano.Psc.Site.Business.Repositories;

public class UserRepository {
    private readonly AppDbContext dbContext;
    private readonly ExceptionBuilder exception;
    private readonly ModelConverter mc;

    public UserRepository(
        AppDbContext dbContext,
        ExceptionBuilder exception,
        ModelConverter mc) {

        this.dbContext = dbContext;
        this.exception = exception;
        this.mc = mc;
    }
    /// <summary>
    /// With saveChanges false the user is only marked for removal, and nothing reaches the database
    /// until the caller saves the context.
    /// </summary>
    public async Task DeleteAsync(User user, bool saveChanges = true) {

        dbContext.Users.Remove(user);
        if (saveChanges) {
            await dbContext.SaveChangesAsync();
        }
    }


    /// <summary>
    /// Builds the pairing with a new Guid and the server's local current time, and returns it even
    /// when it is unsaved, so its Id can be used before the commit.
    /// </summary>
    public async Task<PairedUser> PairWithCertificateAsync(Guid userId, Guid certificateId, bool saveChanges = true) {

        var pairedUser = new PairedUser() {
            Id = Guid.NewGuid(),
            UserId = userId,
            CertificateId = certificateId,
            DatePaired = DateTimeOffset.Now,
        };
        dbContext.PairedUsers.Add(pairedUser);
        if (saveChanges) {
            await dbContext.SaveChangesAsync();
        }
        return pairedUser;
    }


    /// <summary>
    /// Returns null when no user has the subject, and loads only the Devices collection.
    /// </summary>
    public async Task<User> SelectBySubjectWithDevicesAsync(string subject) {

        var user = await dbContext.Users
            .Include(u => u.Devices)
            .FirstOrDefaultAsync(u => u.Subject == subject);
        return user;
    }

    public async Task<bool> IsUserPairedWithCertificateAsync(Guid userId, Guid certificateId) {

        var isPaired = await dbContext.PairedUsers.AsQueryable()
            .AnyAsync(p => p.UserId == userId && p.CertificateId == certificateId);
        return isPaired;
    }


    /// <summary>
    /// Compares the ManagedCertificateId of the paired certificate, not the id of the certificate
    /// itself.
    /// </summary>
    public async Task<bool> IsUserPairedWithManagedCertificateAsync(Guid userId, Guid managedCertificateId) {

        var isPaired = await dbContext.PairedUsers.AsQueryable()
            .Include(p => p.Certificate)
            .AnyAsync(p => p.UserId == userId && p.Certificate.ManagedCertificateId == managedCertificateId);
        return isPaired;
    }

    public async Task<User> SelectBySubjectWithPairingsAsync(string subject) {

        var user = await dbContext.Users
            .Include(u => u.Pairings)
            .FirstOrDefaultAsync(u => u.Subject == subject);
        return user;
    }


    /// <summary>
    /// Loads the pairing, its user, that user's devices and each device's pairings in one query,
    /// and returns null for an unknown id.
    /// </summary>
    public async Task<PairedUser?> SelectPairedUserWithPairedDevicesByPairedUserIdAsync(Guid pairedUserId) {


        var useri = await dbContext.PairedUsers.AsQueryable()
            .Include(p => p.User)
            .ThenInclude(u => u.Devices)
            .ThenInclude(d => d.Pairings)
            .FirstOrDefaultAsync(p => p.Id == pairedUserId);
        return useri;
    }

    public async Task<PaginatedSearchResponse<AccountSummary>> SelectPaginatedAccountsAsync(PaginatedSearchParams searchParams) {


        var query = dbContext.Users
            .Include(u => u.Pairings)
            .AsQueryable();

        // A null or empty Q leaves the query unfiltered; otherwise a user matches when Q appears
        // in the name or the subject.
        if (!string.IsNullOrEmpty(searchParams.Q)) {

            query = query.Where(u =>
                u.Name.Contains(searchParams.Q) ||
                u.Subject.Contains(searchParams.Q));
        }

        // order
        if (searchParams.Order == Spa.Api.PaginationOrders.Descending) {
            query = query.OrderByDescending(u => u.Name);
        } else {
            query = query.OrderBy(u => u.Name);
        }

        // count, offset, limit
        var count = await query.CountAsync();
        var list = await query
            .Skip(searchParams.Offset)
            .Take(searchParams.Limit)
            .ToListAsync();

        // Select is deferred, so each conversion runs only when models is enumerated.
        var models = list.Select(u => this.mc.ToAccountSummary(u));

        return new PaginatedSearchResponse<AccountSummary>(models, count);
    }

    public async Task<AccountModel> SelectRequiredAccountByIdAsync(Guid id) {


        var user = await dbContext.Users
            .Include(u => u.Pairings)
                .ThenInclude(p => p.Certificate)
            .Where(u => u.Id == id)
            .FirstOrDefaultAsync();

        // A missing account raises an API error built from AccountNotFound instead of returning
        // null.
        user = user ?? throw exception.Api(AccountNotFound);
        return this.mc.ToAccountModel(user);


    }
}
