/*
 * Bridges the settings API contract and the payment settings service. ToModel reads one composed
 * snapshot, masks Iugu secrets with PaymentGatewaySettingsChanges.Mask and flags which fields come
 * from stored values. Apply turns an update request into edits keyed on setting keys, then hands
 * them to PaymentGatewaySettingsChanges.Apply to build the next overrides.
 */
using Melsano.Signer.Api.Billing;
using Melsano.Signer.Site.Classes;

namespace Melsano.Signer.Site.Services.Payments.Settings;

/// <summary>
/// The payment gateway settings API's view of the service: a settings snapshot in the contract's
/// models, and an update request turned into the edits <see cref="PaymentGatewaySettingsChanges"/> applies.
/// </summary>
internal static class PaymentGatewaySettingsApiAdapter
{
    /// <summary>The snapshot's values and their sources; secrets are masked.</summary>
    public static PaymentGatewaySettingsModel ToModel(PaymentGatewaySettings settings)
    {
        // FromInterface is true only for keys that had a non-null stored value when the snapshot
        // was composed.
        PaymentGatewaySettingsSources sources = settings.Sources;

        // The cast drops fractional minutes, so an interval of 90 seconds reports 1.
        return new PaymentGatewaySettingsModel {
            Enabled = settings.General.Enabled,
            EnabledFromInterface = sources.Enabled,
            Iugu = new IuguSettingsModel {
                AccountId = settings.Iugu.AccountId,
                TestMode = settings.Iugu.TestMode,
                ApiTokenMasked = PaymentGatewaySettingsChanges.Mask(settings.Iugu.ApiToken),
                WebhooksAuthKeyMasked = PaymentGatewaySettingsChanges.Mask(settings.Iugu.WebhooksAuthKey),
                Sources = new IuguSettingSourcesModel {
                    AccountId = sources.FromInterface(Constants.Settings.IuguAccountId.Key),
                    TestMode = sources.FromInterface(Constants.Settings.IuguTestMode.Key),
                    ApiToken = sources.FromInterface(Constants.Settings.IuguApiToken.Key),
                    WebhooksAuthKey = sources.FromInterface(Constants.Settings.IuguWebhooksAuthKey.Key)
                }
            },
            InvalidSettingKeys = [.. sources.InvalidKeys],
            RefreshIntervalMinutes = (int)PaymentGatewaySettingsRefreshService.RefreshInterval.TotalMinutes
        };
    }

    /// <summary>
    /// A null Enabled in the request clears any stored switch, because Apply writes the value
    /// straight into the new overrides.
    /// </summary>
    public static PaymentGatewaySettingsOverrides Apply(PaymentGatewaySettingsOverrides stored, PaymentGatewaySettingsUpdateRequest request, PaymentGatewaySettingsDescriptors descriptors) => PaymentGatewaySettingsChanges.Apply(stored, request.Enabled, ToEdits(request), descriptors);

    /// <summary>The request's writes as edits keyed on the setting key.</summary>
    public static IReadOnlyDictionary<string, GatewaySettingEdit> ToEdits(PaymentGatewaySettingsUpdateRequest request)
    {
        // A missing Iugu section acts as an empty update: plain fields are cleared, and secrets
        // keep their stored values because their Value is null and Remove is false.
        IuguSettingsUpdate iugu = request.Iugu ?? new IuguSettingsUpdate();

        // TestMode becomes "True" or "False", text that bool.Parse in the flag overlay accepts; a
        // null leaves the field unset.
        return new Dictionary<string, GatewaySettingEdit> {
            [Constants.Settings.IuguAccountId.Key] = new() { Value = iugu.AccountId },
            [Constants.Settings.IuguTestMode.Key] = new() { Value = iugu.TestMode?.ToString() },
            [Constants.Settings.IuguApiToken.Key] = new() { Value = iugu.ApiToken, Remove = iugu.RemoveApiToken },
            [Constants.Settings.IuguWebhooksAuthKey.Key] = new() { Value = iugu.WebhooksAuthKey, Remove = iugu.RemoveWebhooksAuthKey }
        };
    }
}
