/*
 * Serves the Brazil standard PKI set without any options. TrustArbitratorServiceFactory resolves
 * it from the container whenever a service has no provider Type configured.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Melsano.Commons.TrustArbitrator.Pki;
using Melsano.Pki;

namespace Melsano.Commons.TrustArbitrator.Providers
{
    /// <summary>
    /// Provides direct access to the Brazil standard PKIs.
    /// </summary>
    internal class BrazilTrustArbitratorServiceProvider : ITrustArbitratorServiceProvider
    {   
        public Task<(List<JsonStandardPkis>, List<string>)> DecodeTrustArbitratorAsync()
        {
            // Decoding yields one standard PKI, Brazil, and an empty list of strings, the same
            // shape that decoded JSON content returns.
            return Task.FromResult((
                new List<JsonStandardPkis> { JsonStandardPkis.Brazil }, 
                new List<string>()
            ));
        }


        public Task<ITrustArbitrator> GetTrustArbitratorAsync()              
        {            
            return Task.FromResult(TrustArbitratorFactory.Create(JsonStandardPkis.Brazil));
        }
    }
}
