using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Melsano.Signer.Api.Notifications.Providers;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Notifications;
using Melsano.Signer.Site.Configuration;
using Microsoft.Extensions.Logging;

namespace Melsano.Signer.Site.Services.NotificationSenders
{
    /// <summary>
    /// Sends through the channel's enabled providers in order until one succeeds. It keeps one
    /// cached sender per provider name, reused across calls until that provider times out.
    /// </summary>
    public abstract class BaseNotificationSender<TSender> : IDisposable where TSender : IDisposable
    {
        private readonly Func<NotificationChannel, CancellationToken, Task<List<string>>> getEnabledProviderNamesAsync;
        private readonly ILogger logger;
        private readonly ITimeService timeService;
        private readonly Func<string, string>? sanitizeErrorMessage;
        private readonly TimeSpan sendAttemptTimeout;
        private readonly ConcurrentDictionary<string, TSender> senders = new();
        // only entries created locally (not handed out by the factory) are disposed
        private readonly ConcurrentDictionary<string, TSender> ownedSenders = new();
        // owned senders dropped from the cache; other in-flight sends may still use them until Dispose
        private readonly ConcurrentBag<TSender> retiredSenders = new();

        protected BaseNotificationSender(
                            Func<NotificationChannel, CancellationToken, Task<List<string>>> getEnabledProviderNamesAsync,
                            ILogger logger,
                            ITimeService timeService,
                            TimeSpan sendAttemptTimeout,
                            Func<string, string>? sanitizeErrorMessage = null)
        {
            this.getEnabledProviderNamesAsync = getEnabledProviderNamesAsync;
            this.logger = logger;
            this.timeService = timeService;
            this.sanitizeErrorMessage = sanitizeErrorMessage;
            // A zero or negative timeout would expire every attempt at once, so the configured
            // default is used instead.
            this.sendAttemptTimeout = sendAttemptTimeout > TimeSpan.Zero
                ? sendAttemptTimeout
                : NotificationProvidersConfig.DefaultSendAttemptTimeout;
        }

        protected abstract NotificationChannel Channel { get; }
        // returns the sender and whether it was created locally (so the base disposes it)
        protected abstract (TSender sender, bool owned) CreateSender(string senderName);

        private TSender getOrCreateSender(string name)
        {
            // Locally built senders are also recorded in ownedSenders, so eviction and Dispose
            // release only what this class built.
            return senders.GetOrAdd(name, n =>
            {
                var (sender, owned) = CreateSender(n);
                if (owned)
                    ownedSenders[n] = sender;

                return sender;
            });
        }

        // drops a provider whose send died with an in-flight operation, so the next attempt builds
        // a fresh sender: a sender that legitimately takes longer than the timeout is evicted too
        // and pays one extra build, which is the cost of never feeding dead senders back to the pool
        private void evictSender(string name)
        {
            senders.TryRemove(name, out _);

            if (ownedSenders.TryRemove(name, out var owned))
                retiredSenders.Add(owned); // released at Dispose, as concurrent sends may still hold it
            // a factory-provided sender is left to its factory (possibly a shared, cached instance)
        }

        /// <summary>
        /// On success the result holds the failed attempts followed by the successful one. If every
        /// provider fails, NotificationDeliveryException carries all attempts. An empty provider
        /// list throws before anything is sent.
        /// </summary>
        protected async Task<IReadOnlyList<ProviderAttemptData>> IterateSendersAsync(
            Func<TSender, CancellationToken, Task<string>> send,
            bool isResend,
            CancellationToken ct)
        {
            var enabledProviders = await this.getEnabledProviderNamesAsync(this.Channel, ct);

            if (enabledProviders.Count == 0)
                throw new InvalidOperationException($"No enabled providers configured for channel '{this.Channel}'.");

            var providerNames = enabledProviders;

            // Rotating a copy leaves the list returned by the callback unchanged for later calls.
            if (isResend)
                // Rotate so a resend tries a different provider first.
                providerNames = new List<string>(enabledProviders).Rotate(1);

            var attempts = new List<ProviderAttemptData>();
            var exceptions = new List<Exception>();

            foreach (var providerName in providerNames)
            {
                ct.ThrowIfCancellationRequested();

                var attemptDate = timeService.GetDateNow();

                // The attempt token is cancelled by the caller's token or by the timeout,
                // whichever comes first.
                using var attemptCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
                attemptCts.CancelAfter(sendAttemptTimeout);
                Task<string>? sendTask = null;

                try
                {
                    sendTask = send(getOrCreateSender(providerName), attemptCts.Token);
                    // WaitAsync bounds the wait even when the send ignores its token. It raises
                    // TimeoutException after the timeout and OperationCanceledException when the
                    // caller cancels.
                    var messageOrToken = await sendTask.WaitAsync(sendAttemptTimeout, ct);

                    attempts.Add(new ProviderAttemptData(providerName, this.Channel, true, messageOrToken, null, attemptDate));
                    return attempts;
                }
                catch (OperationCanceledException) when (ct.IsCancellationRequested)
                {
                    // This filter runs before the timeout filter. A caller cancellation that
                    // coincides with the timeout is rethrown rather than failed over.
                    observeAbandoned(sendTask);

                    throw; // the caller cancelled the whole operation
                }
                catch (Exception ex) when (ex is TimeoutException || (ex is OperationCanceledException && attemptCts.IsCancellationRequested))
                {
                    // the provider attempt exceeded the per-attempt timeout
                    observeAbandoned(sendTask);

                    // the abandoned send task keeps running on the sender: never reuse it, and fail over
                    var timeout = new TimeoutException($"Provider '{providerName}' timed out after {sendAttemptTimeout}.", ex is TimeoutException ? null : ex);
                    logger.LogWarning(timeout, "Provider '{Provider}' timed out after {Timeout}", providerName, sendAttemptTimeout);

                    // Eviction happens before the next provider is tried, so a retry of the same
                    // name builds a new sender.
                    evictSender(providerName);
                    recordFailure(providerName, timeout, attemptDate, attempts, exceptions);
                }
                catch (OperationCanceledException)
                {
                    // cancellation the caller did not ask for is not a provider failure:
                    // it must not evict the sender nor fail over
                    throw;
                }
                catch (Exception ex)
                {
                    // Ordinary failures keep the sender cached for the next call. Only timeouts
                    // evict it.
                    logger.LogWarning(ex, "Provider '{Provider}' failed", providerName);
                    recordFailure(providerName, ex, attemptDate, attempts, exceptions);
                }
                finally
                {
                    sendTask = null;
                }
            }

            // every provider failed: surface one exception (AggregateException when several)
            var overall = exceptions.Count == 1 ? exceptions[0] : new AggregateException(exceptions);
            // With one failure the provider's own exception is the inner exception. For example,
            // two failures give an AggregateException of two.
            throw new NotificationDeliveryException(attempts, overall);
        }

        private void recordFailure(string providerName, Exception ex, DateTimeOffset attemptDate,
            List<ProviderAttemptData> attempts, List<Exception> exceptions)
        {
            // only the sanitized form of the provider message is recorded
            var failureMessage = this.sanitizeErrorMessage?.Invoke(ex.Message) ?? ex.Message;

            // The sanitized message goes into the attempt history, while the raw exception is kept
            // only for the thrown exception.
            attempts.Add(new ProviderAttemptData(providerName, this.Channel, false, null, failureMessage, attemptDate, NotificationFailureClassifier.Classify(ex)));
            exceptions.Add(ex);
        }

        // observes the exception of an abandoned send task so that it does not surface as an
        // unobserved task exception once the sender gives up
        private static void observeAbandoned(Task? task)
            => task?.ContinueWith(t => t.Exception, CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);

        private void disposeSender(TSender sender)
        {
            try
            {
                sender.Dispose();
            }
            catch (Exception ex)
            {
                logger.LogWarning(ex, "Failed to dispose sender '{Type}'", sender.GetType().Name);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // There is no finalizer here, so the false path only serves derived classes.
            if (!disposing)
                return;

            // dispose only what was created locally; factory-provided senders belong to the factory
            foreach (var sender in ownedSenders.Values)
                disposeSender(sender);

            while (retiredSenders.TryTake(out var retired))
                disposeSender(retired);

            // Clearing makes a second Dispose a no-op for owned senders. The senders cache is left
            // as is.
            ownedSenders.Clear();
        }
    }
}
