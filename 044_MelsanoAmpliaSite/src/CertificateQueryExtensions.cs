/*
 * Filters certificate queries into revoked and not revoked as of a given instant. A certificate
 * counts as revoked once it has a revocation date, or while pending approval once its effective
 * date is reached.
 */
using System.Linq.Expressions;
using Melsano.Amplia.Site.Entities;

namespace Melsano.Amplia.Site;

public static class CertificateQueryExtensions
{
    public static IQueryable<Certificate> WhereIsRevoked(this IQueryable<Certificate> query, DateTimeOffset now)
    {
        var utcNow = now.UtcDateTime;

        return query.Where(c =>
            c.DateRevokedUtc != null ||
            (c.IsPendingApproval && utcNow >= c.DateEffectiveUtc)
        );
    }

    public static IQueryable<Certificate> WhereIsNotRevoked(this IQueryable<Certificate> query, DateTimeOffset now)
    {
        var utcNow = now.UtcDateTime;

        return query.Where(c =>
            c.DateRevokedUtc == null &&
            (
                c.IsPendingApproval == false ||
                utcNow < c.DateEffectiveUtc
            )
        );
    }
}
