/*
 * Serves a trust arbitrator built from JSON text held in the Content option. Both methods read the
 * current options value on each call and pass the text to TrustArbitratorFactory, either to decode
 * it into standard PKIs plus a list of strings or to create the arbitrator itself.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Melsano.Commons.TrustArbitrator.Pki;
using Melsano.Pki;
using Microsoft.Extensions.Options;


namespace Melsano.Commons.TrustArbitrator.Providers
{
    internal class AppSettingTrustArbitratorServiceProvider : ITrustArbitratorServiceProvider
    {
        /// <summary>
        /// Matches the type name that AddAppSetting passes to AddProviderFactory.
        /// </summary>
        public const string ProviderType = "AppSetting";

        private readonly IOptions<AppSettingTrustArbitratorOptions> options;


        public AppSettingTrustArbitratorServiceProvider(
            IOptions<AppSettingTrustArbitratorOptions> options)
        {
            this.options = options;
        }


        private string getContent()
        {
            var content = options.Value.Content;

            // Null and empty content both throw, so the factory never receives blank text.
            if (string.IsNullOrEmpty(content))
                throw new ArgumentNullException("The content for the trust arbitrator JSON must be set in the Content property of the app settings");

            return content;
        }


        public Task<(List<JsonStandardPkis>, List<string>)> DecodeTrustArbitratorAsync()
        {
            return Task.FromResult(TrustArbitratorFactory.Decode(getContent()));
        }


        public Task<ITrustArbitrator> GetTrustArbitratorAsync()
        {
            // The work runs synchronously; the result is wrapped in an already completed Task.
            return Task.FromResult(TrustArbitratorFactory.Create(getContent()));
        }
    }
}
