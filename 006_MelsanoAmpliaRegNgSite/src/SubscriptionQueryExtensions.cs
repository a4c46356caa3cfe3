/*
 * Narrows a subscription query by the filled fields of a search request. Each field adds one
 * Where, so the conditions combine with AND, and the query stays deferred until the caller runs
 * it.
 */
using System.Linq;
using Melsano.AmpliaRegNg.Api.Subscriptions;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.Spa.Engine;
using Melsano.AmpliaRegNg.Site.Entities;

namespace Melsano.AmpliaRegNg.Site;

public static class SubscriptionQueryExtensions
{
    /// <summary>
    /// The subscription filters of a search (name, corporate name and city by normalized part, state, status,
    /// creation day); an empty filter adds no condition.
    /// </summary>
    public static IQueryable<T> WithFilter<T>(this IQueryable<T> query, SubscriptionSearchParams searchParams) where T : Subscription
    {
        if (!string.IsNullOrEmpty(searchParams.Name))
        {
            // The input is normalized with DbNormalize and searched for anywhere inside the stored
            // normalized column, so a part of a name matches. Corporate name and city below work
            // the same way.
            var name = searchParams.Name.DbNormalize();
            query = query.Where(s => s.NormalizedName.Contains(name));
        }
        if (!string.IsNullOrEmpty(searchParams.CorporateName))
        {
            var corporateName = searchParams.CorporateName.DbNormalize();
            query = query.Where(s => s.NormalizedCorporateName.Contains(corporateName));
        }
        if (!string.IsNullOrEmpty(searchParams.City))
        {
            var city = searchParams.City.DbNormalize();
            query = query.Where(s => s.NormalizedCity.Contains(city));
        }
        if (!string.IsNullOrEmpty(searchParams.State))
        {
            // The state must equal the stored code exactly.
            query = query.Where(s => s.StateCode == searchParams.State);
        }
        if (searchParams.Status.HasValue)
        {
            // Status is stored as an encoded code, so the enum is converted with EnumEncoding
            // before the comparison.
            var statusCode = EnumEncoding.GetCode(searchParams.Status.Value);
            query = query.Where(s => s.StatusCode == statusCode);
        }
        if (searchParams.CreationDate.HasValue)
        {
            // Runs from midnight of the given day, in the caller's own offset, to the next
            // midnight, with the later bound excluded. A value at 15:30 at -03:00 selects 00:00 up
            // to but not including the following 00:00 at -03:00.
            var from = new System.DateTimeOffset(searchParams.CreationDate.Value.Date, searchParams.CreationDate.Value.Offset);
            var to = from.AddDays(1);
            query = query.Where(s => s.CreationDate >= from && s.CreationDate < to);
        }
        return query;
    }
}
