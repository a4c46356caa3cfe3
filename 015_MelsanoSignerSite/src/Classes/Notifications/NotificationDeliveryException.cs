namespace Melsano.Signer.Site.Classes.Notifications;

/// <summary>
/// Every provider of a channel failed: carries the attempts made, with the provider's exception
/// (or an AggregateException of several) as the inner exception (written from its callers).
/// </summary>
public class NotificationDeliveryException : Exception
{
    public IReadOnlyList<ProviderAttemptData> Attempts { get; }

    public NotificationDeliveryException(IEnumerable<ProviderAttemptData> attempts, Exception innerException)
        : base("The notification could not be delivered by any provider", innerException)
    {
        Attempts = attempts.ToList();
    }
}

public static class ProviderListExtensions
{
    /// <summary>
    /// Moves the first <paramref name="count"/> items to the end, in place (so a resend tries
    /// another provider first), and returns the list.
    /// </summary>
    public static List<T> Rotate<T>(this List<T> list, int count)
    {
        if (list.Count > 1)
        {
            count %= list.Count;
            var head = list.GetRange(0, count);
            list.RemoveRange(0, count);
            list.AddRange(head);
        }
        return list;
    }
}
