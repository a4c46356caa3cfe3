using System.Collections.Generic;


namespace Melsano.Commons.TrustArbitrator
{
    /// <summary>
    /// The options for configuring Trust Arbitrator services as a group.
    /// </summary>
    public class TrustArbitratorServicesOptions
    {
        /// <summary>
        /// The name of the default Trust Arbitrator service to inject into services in the application that use
        /// the ITrustArbitratorService service. This is only used if a service is not configured
        /// to use a specific named Trust Arbitrator service.
        /// </summary>
        public string? DefaultService { get; set; }


        /// <summary>
        /// The names of all configured named Trust Arbitrator services.
        /// </summary>
        public List<string>? NamedServices { get; set; }

        /// <summary>
        /// Directly from the Type property of the root configuration section.
        /// </summary>
        public bool HasDefaultNamedService { get; set; }
    }
}
