/*
 * Abstracts the clock: local and UTC current time, a nullable date lookup, and network time as a
 * long.
 */
using System;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Services
{
    public interface ITimeService
    {
        DateTimeOffset GetDateNow();
        DateTimeOffset? GetDate(DateTimeOffset? date);
        DateTime GetUtcNow();
        Task<long> GetNetworkTimeAsync();
    }
}
