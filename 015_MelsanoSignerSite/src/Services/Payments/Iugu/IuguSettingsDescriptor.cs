/*
 * Describes the Iugu settings: the base descriptor is given one setter per key, which maps stored
 * values into IuguConfig. The API token is reported as the active key and AccountId as the account
 * key, while the passed values dictionary is ignored. The credentials combine the token, test mode
 * and account id.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Services.Payments.Settings;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Services.Payments.Iugu
{
    public class IuguSettingsDescriptor : PaymentGatewaySettingsDescriptor<IuguConfig>
    {
        public IuguSettingsDescriptor(IOptions<IuguConfig> options)
            : base(options)
        {
            Text(Constants.Settings.IuguAccountId, (c, v) => c.AccountId = v);
            Flag(Constants.Settings.IuguTestMode, (c, v) => c.TestMode = v);
            Secret(Constants.Settings.IuguApiToken, (c, v) => c.ApiToken = v);
            Secret(Constants.Settings.IuguWebhooksAuthKey, (c, v) => c.WebhooksAuthKey = v);
        }

        public override PaymentGatewayTypes Gateway => PaymentGatewayTypes.Iugu;

        protected override string? GetActiveKey(IuguConfig config) => config.ApiToken;

        protected override string GetAccountKey(IuguConfig config, IReadOnlyDictionary<string, string?> values) => config.AccountId;

        protected override GatewayCredentials GetCredentials(IuguConfig config) => new()
        {
            ApiKey = config.ApiToken,
            TestMode = config.TestMode,
            AccountId = config.AccountId,
        };
    }
}
