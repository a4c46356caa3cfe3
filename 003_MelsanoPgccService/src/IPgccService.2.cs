using System;
using System.Threading;
using System.Threading.Tasks;

namespace Melsano.PgccService
{
    /// <summary>Provides operations to integrate with PGCC provider</summary>
    public interface IPgccService : IDisposable
    {
        /// <summary>Gets the configured service name</summary>
        string Name { get; }

        /// <summary>Gets the service provider type</summary>
        string ProviderType { get; }

        /// <summary>Generates hash identification on PGCC provider / OpenConsent</summary>
        /// <param name="request">Information about hash</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>"Generate hash" result data</returns>
        Task<GetHashResult> GetHashAsync(GetHashRequest request, CancellationToken cancellationToken = default);

        /// <summary>Registers a consent on PGCC provider / OpenConsent</summary>
        /// <remarks>The consent is only confirmed when registration is ensured (successful HTTP status and "ATIVO" status) - any other outcome (including "processing" status) is reported as error</remarks>
        /// <param name="request">Information about consent</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>"Register consent" result data</returns>
        Task<RegisterConsentResult> RegisterConsentAsync(RegisterConsentRequest request, CancellationToken cancellationToken = default);

        /// <summary>Gets the status of a subject consent on PGCC provider / OpenConsent</summary>
        /// <remarks>
        /// The OpenConsent consent status endpoint only accepts the subject CPF as search argument, but the response is only
        /// accepted when the returned use case matches the requested use case (otherwise the consent of another use case
        /// would be misinterpreted). For indirect consents (<see cref="GetConsentStatusRequest.AnuenteCnpj"/> informed), the
        /// indirect CNPJ is sent in addition to the CPF
        /// </remarks>
        /// <param name="request">Information about consent</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Consent status result data</returns>
        Task<GetConsentStatusResult> GetConsentStatusAsync(GetConsentStatusRequest request, CancellationToken cancellationToken = default);
    }
}
