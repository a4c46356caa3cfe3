/*
 * Delivers a notification over one channel by trying an ordered chain of providers, stopping at
 * the first whose send delegate completes without throwing. Derived classes supply the channel and
 * build a sender for each provider name. Senders are cached by name for the life of this object,
 * and those marked as owned are disposed with it. Every attempt is recorded with its provider,
 * time and either message key or error. When all providers fail, those records travel inside a
 * NotificationDeliveryException.
 */
using System.Collections.Concurrent;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Notifications;
using Microsoft.Extensions.Logging;

namespace Melsano.Signer.Site.Services.NotificationSenders;

/// <summary>
///     Abstract base for notification senders that iterate through an ordered
///     list of enabled providers until one succeeds.
/// </summary>
public abstract class BaseNotificationSender<TSender> : IDisposable where TSender : IDisposable
{
    /// <summary>
    /// Called once per send to get provider names in priority order for the channel.
    /// </summary>
    private readonly Func<Api.Notifications.Providers.NotificationChannel, CancellationToken, Task<List<string>>> _getEnabledProviderNamesAsync;
    private readonly ILogger _logger;
    private readonly ITimeService _timeService;
    /// <summary>
    /// One sender per provider name, reused across sends.
    /// </summary>
    private readonly ConcurrentDictionary<string, TSender> _senders;
    /// <summary>
    /// Only senders that CreateSender marked as owned; Dispose releases these and leaves the others
    /// alone.
    /// </summary>
    private readonly ConcurrentBag<TSender> _ownedSenders;

    /// <summary>Channel this sender is responsible for.</summary>
    protected abstract Api.Notifications.Providers.NotificationChannel Channel { get; }

    /// <summary>Creates a sender for the named provider.</summary>
    protected abstract (TSender sender, bool isOwned) CreateSender(string senderName);

    protected BaseNotificationSender(
        Func<Api.Notifications.Providers.NotificationChannel, CancellationToken, Task<List<string>>> getEnabledProviderNamesAsync,
        ILogger logger,
        ITimeService timeService)
    {
        _getEnabledProviderNamesAsync = getEnabledProviderNamesAsync;
        _logger = logger;
        _timeService = timeService;
        _senders = new ConcurrentDictionary<string, TSender>();
        _ownedSenders = new ConcurrentBag<TSender>();
    }

    private TSender getOrCreateSender(string name)
    {
        // If threads race on a new name, GetOrAdd can run the factory more than once. Any owned
        // sender made that way is still added to _ownedSenders and so disposed later.
        return _senders.GetOrAdd(name, n =>
        {
            var (sender, isOwned) = CreateSender(n);
            if (isOwned) _ownedSenders.Add(sender);
            return sender;
        });
    }

    /// <summary>
    ///     Iterates through enabled providers in priority order, calling
    ///     <paramref name="send"/> for each one until a success is returned.
    /// </summary>
    /// <param name="isResend">
    ///     When true, skips the first provider (non-destructive rotation).
    ///     New requests should pass false.
    /// </param>
    protected async Task<IReadOnlyList<ProviderAttemptData>> IterateSendersAsync(
        Func<TSender, CancellationToken, Task<string>> send,
        bool isResend,
        CancellationToken ct)
    {
        var orderedNames = await _getEnabledProviderNamesAsync(Channel, ct);

        // An empty provider list fails at once, before any attempt is made.
        if (orderedNames.Count == 0)
            throw new InvalidOperationException($"No enabled providers configured for channel '{Channel}'.");

        // Rotation works on a copy of the delegate's list, not on that list itself.
        if (isResend)
            orderedNames = new List<string>(orderedNames).Rotate(1);

        var attempts = new List<ProviderAttemptData>();
        var exceptions = new List<Exception>();

        foreach (var providerName in orderedNames)
        {
            // Cancellation is checked before each provider, outside the try, so it ends the loop
            // without adding an attempt.
            ct.ThrowIfCancellationRequested();

            var attemptDate = _timeService.GetDateNow();

            try
            {
                var sender = getOrCreateSender(providerName);
                var messageKey = await send(sender, ct);

                // Returns as soon as one provider succeeds. With providers A, B, C where A throws
                // and B succeeds, two records come back and C is never tried.
                attempts.Add(new ProviderAttemptData(providerName, Channel, true, messageKey, null, attemptDate));
                return attempts;
            }
            catch (OperationCanceledException)
            {
                throw; // let caller handle cancellation
            }
            catch (Exception ex)
            {
                attempts.Add(new ProviderAttemptData(providerName, Channel, false, null, ex.Message, attemptDate));
                exceptions.Add(ex);
                _logger.LogWarning(ex, "Provider '{Provider}' failed", providerName);
            }
        }

        // A single failure is passed on as is; two or more are wrapped in an AggregateException in
        // attempt order.
        var innerException = exceptions.Count == 1
            ? exceptions[0]
            : new AggregateException(exceptions);

        throw new NotificationDeliveryException(attempts, innerException);
    }

    /// <summary>
    /// Dispose pattern methods.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!disposing)
            return;

        // Each owned sender's Dispose failure is logged and the loop moves on, so one faulty
        // sender does not stop the rest.
        foreach (var sender in _ownedSenders)
        {
            try
            {
                sender.Dispose();
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to dispose sender '{Type}'", sender.GetType().Name);
            }
        }
    }
}
