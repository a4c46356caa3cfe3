/*
 * Composable IQueryable filters on registration agents that callers chain before running the
 * query. One filter scopes the agents by authority. The other drops removed and canceled agents by
 * comparing stored status codes.
 */
using System.Linq;
using Melsano.AmpliaRegNg.Site.Entities;
namespace Melsano.AmpliaRegNg.Site;

public static class RegistrationAgentQueryExtensions
{
    public static IQueryable<RegistrationAgent> WithAuthority(this IQueryable<RegistrationAgent> query, Authority authority)
    {
        // A registration authority matches its own agents, and a certification authority matches
        // the agents of every registration authority under it. Null or any other Authority leaves
        // the query unfiltered.
        switch (authority)
        {
            case RegistrationAuthority ra:
                query = query.Where(r => r.RegistrationAuthorityId == ra.Id);
                break;
            case CertificationAuthority ca:
                query = query.Where(r => r.RegistrationAuthority.CertificationAuthorityId == ca.Id);
                break;
        }

        return query;
    }

    /// <summary>
    /// Agents neither removed nor canceled (RegistrationAgent.IsActive as a query, on the stored status code).
    /// </summary>
    public static IQueryable<RegistrationAgent> WhereIsActive(this IQueryable<RegistrationAgent> query)
        => query.Where(r => r.StatusCode != removedCode && r.StatusCode != canceledCode);

    /// <summary>
    /// Codes are resolved once at type load and captured as plain strings in the query.
    /// </summary>
    private static readonly string removedCode = Melsano.Spa.Engine.EnumEncoding.GetCode(Melsano.AmpliaRegNg.Api.RegistrationAgentStatus.Removed);
    private static readonly string canceledCode = Melsano.Spa.Engine.EnumEncoding.GetCode(Melsano.AmpliaRegNg.Api.RegistrationAgentStatus.Canceled);
}
