/*
 * Registers the app-setting and blob-storage pieces of a trust arbitrator services builder in one
 * chained call.
 */
using Melsano.Commons.TrustArbitrator.BlobStorage;
using Melsano.Commons.TrustArbitrator.Providers;

namespace Melsano.Commons.TrustArbitrator.All
{
    public static class TrustArbitratorBuilderAllExtensions
    {
        public static ITrustArbitratorServicesBuilder AddAll (this ITrustArbitratorServicesBuilder builder)
        {
            // Runs AddAppSetting before AddBlobStorage and returns the latter's builder so callers
            // can keep chaining.
            return builder.AddAppSetting().AddBlobStorage();
        }		
    }
}
