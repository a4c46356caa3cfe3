using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Services.Payments.Settings;

/// <summary>
/// Config is passed as object, so the compiler does not check that it matches the section this
/// descriptor's Compose builds.
/// </summary>
public interface IPaymentGatewaySettingsDescriptor
{
    /// <summary>
    /// The gateway type whose settings this descriptor lays out.
    /// </summary>
    PaymentGatewayTypes Gateway { get; }

    /// <summary>
    /// This gateway's manageable settings, in display order.
    /// </summary>
    IReadOnlyList<GatewaySettingField> Fields { get; }

    /// <summary>The setting holding the provider account id.</summary>
    GatewaySettingField StoredAccountKeyField { get; }

    /// <summary>
    /// Build this gateway's section instance from the current value of each of its fields
    /// (<paramref name="values"/>).
    /// </summary>
    object Compose(IReadOnlyDictionary<string, string> values);

    /// <summary>The active API key.</summary>
    string GetActiveKey(object config);

    /// <summary>The account id the gateway resolves credentials against.</summary>
    string GetAccountKey(object config, IReadOnlyDictionary<string, string> values);

    /// <summary>The credentials used for validation.</summary>
    GatewayCredentials GetCredentials(object config);

    /// <summary>
    /// Resolves the provider account id for the given configuration.
    /// </summary>
    Task<string> ResolveAccountKeyAsync(object config, IReadOnlyDictionary<string, string> values, IPaymentGatewayCredentialValidator validator, CancellationToken ct = default);
}
