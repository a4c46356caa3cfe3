/*
 * Turns already resolved named options into an AppSetting provider; OptionsWrapper lets the
 * provider keep an IOptions constructor while holding one specific name's options.
 */
using Microsoft.Extensions.Options;


namespace Melsano.Commons.TrustArbitrator.Providers
{
    internal class AppSettingTrustArbitratorServiceProviderFactory : ITrustArbitratorServiceProviderFactory<AppSettingTrustArbitratorOptions>
    {
        public ITrustArbitratorServiceProvider CreateProvider(string name, AppSettingTrustArbitratorOptions options) => new AppSettingTrustArbitratorServiceProvider(new OptionsWrapper<AppSettingTrustArbitratorOptions>(options));
    }
}
