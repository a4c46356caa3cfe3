namespace Melsano.Commons.TrustArbitrator
{
    /// <summary>
    /// Configurator for the primary / unnamed Trust Arbitrator service.
    /// </summary>
    internal class TrustArbitratorConfigurator : TrustArbitratorServiceProviderConfigurator<TrustArbitratorOptions>
    {
    }
}
