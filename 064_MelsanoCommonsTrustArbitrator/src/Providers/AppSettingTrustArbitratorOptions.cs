namespace Melsano.Commons.TrustArbitrator.Providers
{
    public class AppSettingTrustArbitratorOptions
    {
        /// <summary>
        /// The content of the trust arbitrator JSON.
        /// If multiple trust arbitrators are to be used,
        /// create separate named services for each.
        /// </summary>
        public string? Content { get; set; }
    }
}
