namespace Melsano.Signer.Site.Classes.Notifications;

/// <summary>
/// A bounded-retry wrapper over a notification send. A failed attempt gets a few more chances
/// with a short delay before the operation degrades to its fallback. Cancellation propagates
/// instead of being swallowed, and every failed attempt is handed to onError.
/// </summary>
public static class NotificationRetry
{
    public static async Task<T> RunAsync<T>(
        Func<CancellationToken, Task<T>> send,
        int maxAttempts,
        TimeSpan delay,
        Action<int, Exception> onError,
        T fallback,
        CancellationToken ct)
    {
        // If maxAttempts is zero or less, send is never called and fallback is returned.
        for (int attempt = 1; attempt <= maxAttempts; attempt++)
        {
            try
            {
                return await send(ct);
            }
            catch (Exception ex) when (ex is not OperationCanceledException || !ct.IsCancellationRequested)
            {
                onError(attempt, ex);
                if (attempt < maxAttempts)
                {
                    // There is no wait after the last attempt. Three attempts with a two-second
                    // delay wait four seconds at most, and cancellation during the wait throws.
                    await Task.Delay(delay, ct);
                }
            }
        }

        return fallback;
    }
}
