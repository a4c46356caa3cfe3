/*
 * Contract for building a named trust arbitrator provider from typed options.
 */
namespace Melsano.Commons.TrustArbitrator
{
    public interface ITrustArbitratorServiceProviderFactory<TOptions>
    {
        ITrustArbitratorServiceProvider CreateProvider(string name, TOptions options);
    }
}
