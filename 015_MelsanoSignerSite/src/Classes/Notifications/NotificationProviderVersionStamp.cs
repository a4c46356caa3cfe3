namespace Melsano.Signer.Site.Classes.Notifications;

/// <summary>
/// The optimistic-concurrency token the managed provider endpoints exchange. It covers only the
/// notification provider rows — (key, snapshottedAt) pairs ordered by key, never their content.
/// </summary>
public sealed record NotificationProviderVersionStamp(string Value)
{
    /// <summary>
    /// The value is ordered by key, so enumeration order never changes it. No rows give an empty
    /// string, and one row gives "&lt;guid N format&gt;:&lt;ticks&gt;".
    /// </summary>
    public static NotificationProviderVersionStamp From(IEnumerable<(Guid Key, DateTime SnapshottedAt)> rows) =>
        new(string.Join(';', rows.OrderBy(r => r.Key)
            .Select(r => $"{r.Key:N}:{r.SnapshottedAt.Ticks}")));
}
