namespace Melsano.Commons.TrustArbitrator
{
    /// <summary>
    /// The options for configuring a specific named Trust Arbitrator service.
    /// A named service allows more than one set of options to be configured, and
    /// used within the application via the individual services.
    /// </summary>
    public class TrustArbitratorOptions
    {
        /// <summary>
        /// Provider type name. When null or empty the factory falls back to the built-in Brazil
        /// provider.
        /// </summary>
        public string? Type { get; set; }
    }
}
