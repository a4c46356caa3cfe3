using System.Threading.Tasks;
using Melsano.Cloudhub.Api;

namespace Melsano.Cloudhub.Client
{
    /// <summary>
    /// Represents a client for the Cloudhub API.
    /// </summary>
    public interface ICloudhubClient
    {
        /// <summary>
        /// Creates a user session, with the token included in the response.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns>The session</returns>
        Task<SessionModel> CreateSessionAsync(SessionCreateRequest request);

        /// <summary>
        /// Gets a value that indicates wether a service is available for a given user identifier.
        /// </summary>
        /// <param name="serviceName">Name of the service.</param>
        /// <param name="identifier">The identifier value.</param>
        /// <param name="identifierType">Type of the identifier.</param>
        /// <returns>Whether or not the service is available</returns>
        Task<GetServiceAvailabilityResponse> GetServiceAvailabilityAsync(string serviceName, string identifier,
            IdentifierTypes identifierType = IdentifierTypes.TaxId);

        /// <summary>
        /// Gets the signer certificate from the response of a successful authentication attempt, given the encoded session.
        /// </summary>
        /// <param name="encodedSession">The encoded session.</param>
        /// <returns>The signer certificate.</returns>
        Task<byte[]> GetCertificateAsync(string encodedSession);

        /// <summary>
        /// Gets the signer certificate from the response of a successful authentication attempt, given the encoded session
        /// (API V2).
        /// </summary>
        /// <param name="encodedSession">The encoded session.</param>
        /// <returns>The <see cref="CertificateModel"/> response.</returns>
        Task<CertificateModel> GetCertificateModelAsync(string encodedSession);

        /// <summary>
        /// Get the custom state from the response of a successful authentication attempt, given the encoded session.
        /// This attribute is only present if the AuthenticationRequest was initialized with a custom state.
        /// </summary>
        /// <param name="encodedSession">The encoded session.</param>
        /// <returns>The custom state.</returns>
        Task<string> GetCustomStateAsync(string encodedSession);

        /// <summary>
        /// Signs the hash.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns>The signature, as a DER-encoded PKCS #7 document.</returns>
        Task<byte[]> SignHashAsync(SignHashRequest request);
    }
}
