using System;
using System.Threading;
using System.Threading.Tasks;

namespace Melsano.PgccService
{
    /// <summary>Provides operations to integrate with the specific PGCC provider</summary>
    public interface IPgccServiceProvider : IDisposable
    {
        /// <summary>Gets provider type</summary>
        string Type { get; }

        /// <summary>Generates hash identification</summary>
        /// <param name="request">Information about hash</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>"Generate hash" result data</returns>
        Task<GetHashResult> GetHashAsync(GetHashRequest request, CancellationToken cancellationToken = default);

        /// <summary>Registers a consent</summary>
        /// <remarks>The consent is only confirmed when registration is ensured - any other outcome (including "processing" status) is reported as error</remarks>
        /// <param name="request">Information about consent</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>"Register consent" result data</returns>
        Task<RegisterConsentResult> RegisterConsentAsync(RegisterConsentRequest request, CancellationToken cancellationToken = default);

        /// <summary>Gets the status of a subject consent</summary>
        /// <remarks>The consent is only accepted when it belongs to the requested use case - otherwise the response is reported as error</remarks>
        /// <param name="request">Information about consent</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Consent status result data</returns>
        Task<GetConsentStatusResult> GetConsentStatusAsync(GetConsentStatusRequest request, CancellationToken cancellationToken = default);
    }
}
