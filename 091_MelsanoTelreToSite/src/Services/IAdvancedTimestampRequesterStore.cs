using Melsano.Pki;
using Melsano.Pki.Cades;

namespace Melsano.TelreTo.Site.Services
{
    /// <summary>
    /// Concrete implementations of this class act as stores of the request state and results of the <c><see cref="IAdvancedTimestampRequester"/></c> interface methods.
    /// </summary>
    public interface IAdvancedTimestampRequesterStore : IAdvancedTimestampRequester, ITimestampRequester
    {
        /// <summary>
        /// Gets the timestamp result
        /// </summary>
        CadesTimestamp Timestamp { get; }
    }
}
