using System.Collections.Generic;

namespace Melsano.Signer.Api.TrustServiceProviders
{
    /// <summary>
    /// Represents a TSP (Trust Service Provider) session with its available services.
    /// </summary>
    public class TspSessionModel
    {
        /// <summary>
        /// The unique session identifier.
        /// </summary>
        public string SessionId { get; set; }

        /// <summary>
        /// List of available TSP services for this session.
        /// </summary>
        public List<TrustServiceAuthParametersModel> Services { get; set; }

        /// <summary>
        /// Indicates whether the session was created using cloudhub.
        /// </summary>
        public bool ViaCloudhub { get; set; }

    }

    /// <summary>
    /// Represents the authentication parameters for a specific TSP service.
    /// </summary>
    public class TrustServiceAuthParametersModel
    {
        /// <summary>
        /// Information about the trust service provider.
        /// </summary>
        public TrustServiceInfoModel ServiceInfo { get; set; }

        /// <summary>
        /// URL to initiate authentication with this TSP service.
        /// </summary>
        public string AuthUrl { get; set; }
    }

    /// <summary>
    /// Information about a specific trust service provider.
    /// </summary>
    public class TrustServiceInfoModel
    {
        /// <summary>
        /// The display name of the trust service.
        /// </summary>
        public string ServiceName { get; set; }

        /// <summary>
        /// The provider identifier.
        /// </summary>
        public string Provider { get; set; }

        /// <summary>
        /// The service endpoint identifier.
        /// </summary>
        public string Endpoint { get; set; }

        /// <summary>
        /// URL for the service badge/logo.
        /// </summary>
        public string BadgeUrl { get; set; }
    }
}
