/*
 * Describes which subscriptions something covers: either all of them through the All flag, or a
 * list of ids. Of removes duplicate ids. Union and Restrict return new scopes and never change the
 * current one.
 */
namespace Melsano.Signer.Site.Classes;

public class SubscriptionScope
{
    public static readonly SubscriptionScope AllSubscriptions = new(
        all: true,
        subscriptionIds: []);

    public bool All { get; }
    public IReadOnlyList<Guid> SubscriptionIds { get; }

    /// <summary>
    /// False when All is set, even though the id list of AllSubscriptions is empty.
    /// </summary>
    public bool IsEmpty => !All && SubscriptionIds.Count == 0;

    private SubscriptionScope(bool all, IReadOnlyList<Guid> subscriptionIds) {
        All = all;
        SubscriptionIds = subscriptionIds;
    }

    public static SubscriptionScope Of(IEnumerable<Guid> subscriptionIds) =>
        new(all: false, subscriptionIds: subscriptionIds.Distinct().ToList());

    public static SubscriptionScope Of(params Guid[] subscriptionIds) => Of((IEnumerable<Guid>)subscriptionIds);

    public bool Contains(Guid subscriptionId) =>
        All || SubscriptionIds.Contains(subscriptionId);

    public SubscriptionScope Union(SubscriptionScope other) {
        if (All || other.All)
            return AllSubscriptions;
        // Of removes ids that appear in both scopes.
        return Of(SubscriptionIds.Concat(other.SubscriptionIds));
    }

    /// <summary>
    /// Yields just that id when the scope covers it, including when All is set; otherwise an empty
    /// scope.
    /// </summary>
    public SubscriptionScope Restrict(Guid subscriptionId) =>
        Contains(subscriptionId) ? Of([subscriptionId]) : Of([]);
}
