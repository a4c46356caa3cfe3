using System.Collections.Generic;
using System.Threading.Tasks;
using Melsano.Commons.TrustArbitrator.Pki;
using Melsano.Pki;


namespace Melsano.Commons.TrustArbitrator
{
    /// <summary>
    /// Implementation of a named Trust Arbitrator service.
    /// </summary>
    internal class TrustArbitratorService : ITrustArbitratorService
    {
        /// <summary>
        /// Every call is passed through, so caching or copying is the provider's concern.
        /// </summary>
        private readonly ITrustArbitratorServiceProvider provider;


        /// <summary>
        /// Gets the Trust Arbitrator service name.
        /// </summary>
        public string Name { get; }


        /// <summary>
        /// The name is kept only for callers to identify the service; the provider is already bound
        /// to that name's options.
        /// </summary>
        public TrustArbitratorService(
            string name,
            ITrustArbitratorServiceProvider provider)
        {
            Name = name;
            this.provider = provider;
        }


        /// <summary>
        /// Async method to provide the Trust Arbitrator to validate certificates
        /// based on the configured content. In order to be able to manage any
        /// caching or optimization of the ITrustArbitrator, this method is provided
        /// to retrieve it from the service when needed.
        /// </summary>
        /// <returns>A Task for getting an ITrustArbitrator.</returns>
        public Task<ITrustArbitrator> GetTrustArbitratorAsync()
        {
            return provider.GetTrustArbitratorAsync();
        }

        /// <summary>
        /// Async method to provide the decoded representation for the PKIs which are part of
        /// the current trust arbitrator. This is useful to consult only a given subset of
        /// PKIs' anchors and intermediates. MUST return a copy of the structure that cannot be
        /// part of any caching, in order for the decoded data to be maintained and cleared
        /// by the consumer application, if it wants, without creating side effects.
        /// </summary>
        public Task<(List<JsonStandardPkis>, List<string>)> DecodeTrustArbitratorAsync()
        {
            // Both providers shown build new lists on each call, which keeps the copy rule.
            return provider.DecodeTrustArbitratorAsync();
        }    } //-- class TrustArbitratorService
}
