/*
 * Returns a tier's providers grouped by ascending priority, rotating each group's starting
 * provider on every call; rotation counters live per priority value and are shared by all callers
 * and threads.
 */
using System.Collections.Concurrent;
using Melsano.TelreTo.Site.Entities;

namespace Melsano.TelreTo.Site.Services;

public class TimestampProviderSelector
{
    private readonly TimestampManager timestampManager;
    /// <summary>
    /// Keyed by priority alone, so groups with equal priority share one counter.
    /// </summary>
    private readonly ConcurrentDictionary<uint, RoundRobinState> priorityRoundRobinStates = new();
    public TimestampProviderSelector(TimestampManager timestampManager)
    {
        this.timestampManager = timestampManager;
    }
    public List<TimestampProvider> GetProviders(TimestampTier tier)
    {
        var providers = timestampManager.GetRequiredTierProviders(tier);
        var priorityGroups = providers
            .GroupBy(p => timestampManager.GetProviderOptions(p).Priority)
            .OrderBy(g => g.Key);
        return priorityGroups
            .SelectMany(group => orderByRoundRobin(group.Key, group.ToList()))
            .ToList();
    }
    private IEnumerable<TimestampProvider> orderByRoundRobin(uint priority, List<TimestampProvider> providers)
    {
        var state = priorityRoundRobinStates.GetOrAdd(priority, _ => new RoundRobinState());
        // With providers A,B,C, successive calls shift 0,1,2,0, giving ABC, BCA, CAB, ABC; groups
        // from GroupBy are never empty, so Count is nonzero.
        var initialShift = (int)(state.GetNextShift() % providers.Count);

        return providers.Skip(initialShift).Concat(providers.Take(initialShift));
    }
    private class RoundRobinState
    {
        /// <summary>
        /// Starts at -1 so the first atomic increment yields shift zero.
        /// </summary>
        private long shiftIndex = -1;
        public long GetNextShift() => Interlocked.Increment(ref shiftIndex);
    }
}
