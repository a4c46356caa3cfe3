using Melsano.Pki;
using Melsano.TelreTo.Site.Entities;

using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Services
{
    /// <summary>
    /// Interface for implementations of <c><see cref="ITimestampRequester"/></c> with additional features.
    /// </summary>
    public interface IAdvancedTimestampRequester : ITimestampRequester
    {
        /// <summary>
        /// Obtains a timestamp of the specified content.
        /// </summary>
        /// <param name="parameters">Encoded content to be timestamped, cannot be null. If parameters.Hash is null, parameters.Content cannot be null.</param>
        /// <param name="forceProvider">Force a specific timestamp provider</param>
        /// <returns>
        /// Task that completes with the timestamp.
        /// </returns>
        Task<TimestampResult> GetTimestampAsync(TimestampParameters parameters, TimestampProvider? forceProvider = null);
    }
}
