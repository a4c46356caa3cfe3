/*
 * Lets callers wait for a named event and wakes them when that name is emitted, entirely within
 * one process. Each name maps to one TaskCompletionSource that all current waiters share.
 * EmitAsync removes and completes it, so later waiters get a new one and wait for the next
 * emission. An emission with no waiter registered is dropped.
 */
using System.Collections.Concurrent;

namespace Melsano.TelreTo.Site.Services
{
    /// <summary>
    /// Service that implements an event bus in-memory. Will only work for single instance apps.
    /// </summary>
    public class SimpleEventNotificationService : IEventNotificationService
    {
        /// <summary>
        /// In-memory registry of event names and the associated task completion sources.
        /// </summary>
        private readonly ConcurrentDictionary<string, TaskCompletionSource<bool>> completionSources = [];

        /// <summary>
        /// Called once after construction; the base version does nothing, and
        /// DbEventNotificationService starts its polling loop here.
        /// </summary>
        public virtual void Initialize()
        {
            // do nothing. inheritors can override this to implement custom initialization logic
        }

        public virtual Task EmitAsync(string eventName)
        {
            // Removing before completing means a WhenAsync call made after this emission waits for
            // the next one rather than returning at once.
            if (completionSources.TryRemove(eventName, out var tcs)) {
                // The boolean result is never read; continuations of awaiting callers may run
                // inline on this thread before EmitAsync returns.
                tcs.SetResult(false);
            }
            return Task.CompletedTask;
        }

        public virtual async Task WhenAsync(string eventName, CancellationToken ct = default)
        {
            var evTask = getCompletionSource(eventName).Task;
            // With no token supplied the wait can only end by an emission; otherwise whichever of
            // the event and cancellation comes first ends it.
            if (ct == default) {
                await evTask;
            }
            else {
                await Task.WhenAny(evTask, ct.WhenCancelled());
                // Turns a cancelled wait into OperationCanceledException; the completion source
                // stays registered for other waiters.
                ct.ThrowIfCancellationRequested();
            }
        }

        private TaskCompletionSource<bool> getCompletionSource(string eventName)
        {
            // Concurrent callers for the same name all get the single stored source, even if the
            // factory happens to run more than once.
            return completionSources.GetOrAdd(eventName, _ => new TaskCompletionSource<bool>());
        }
    }
}
