using Melsano.Signer.Api;
using Melsano.Signer.Site.Configuration;

namespace Melsano.Signer.Site.Services.Payments.Settings;

/// <summary>
/// The effective payment gateway settings of one snapshot: per gateway, the copy of its
/// option group with every value its descriptor overlaid — ready to validate and to read.
/// </summary>
public sealed class PaymentGatewaySettings
{
    readonly PaymentGatewaySettingsDescriptors descriptors;
    readonly IReadOnlyDictionary<PaymentGatewayTypes, object> configs;
    readonly IReadOnlyDictionary<string, string> storedValues;

    public PaymentGatewaySettings(PaymentGatewayConfig general, PaymentGatewaySettingsDescriptors descriptors, PaymentGatewaySettingsSources sources, IReadOnlyDictionary<string, string> storedValues)
    {
        General = general;
        Sources = sources;
        this.descriptors = descriptors;
        // Copied so that later edits to the overrides' Values dictionary cannot change this
        // snapshot or drift from the configs composed below.
        this.storedValues = new Dictionary<string, string>(storedValues);
        // Every gateway is composed eagerly. A stored flag that fails to parse throws from this
        // constructor. Duplicate gateways were already rejected by the descriptors.
        configs = descriptors.All.ToDictionary(d => d.Gateway, d => d.Compose(this.storedValues));
    }

    /// <summary>Payment settings independent of the gateway: the active gateway and the on/off switch.</summary>
    public PaymentGatewayConfig General { get; }

    /// <summary>
    /// Throws InvalidOperationException when no Iugu descriptor is registered.
    /// </summary>
    public IuguConfig Iugu => GetConfig<IuguConfig>(PaymentGatewayTypes.Iugu);

    /// <summary>Which values of the snapshot came from the stored settings.</summary>
    public PaymentGatewaySettingsSources Sources { get; }

    /// <summary>Any gateway's effective option group; the descriptor pairing keeps the returned type the one <paramref name="gateway" /> maps to.</summary>
    public object GetConfig(PaymentGatewayTypes gateway) => configs.TryGetValue(gateway, out object? config) ? config : throw new InvalidOperationException($"Payment gateway {gateway} has no settings descriptor");

    /// <summary>
    /// Throws InvalidCastException when T is not the option group type of that gateway's
    /// descriptor.
    /// </summary>
    public T GetConfig<T>(PaymentGatewayTypes gateway) where T : class => (T)GetConfig(gateway);

    /// <summary>The account key of the active gateway.</summary>
    public string? GetActiveAccountKey() => GetAccountKey(General.Gateway);

    /// <summary>Any gateway's account key.</summary>
    public string? GetAccountKey(PaymentGatewayTypes gateway) => descriptors.Get(gateway).GetAccountKey(GetConfig(gateway), storedValues);

    /// <summary>
    /// Like GetAccountKey, this throws InvalidOperationException for a gateway without a
    /// descriptor.
    /// </summary>
    public string? GetActiveKey(PaymentGatewayTypes gateway) => descriptors.Get(gateway).GetActiveKey(GetConfig(gateway));

    public GatewayCredentials? GetCredentials(PaymentGatewayTypes gateway) => descriptors.Get(gateway).GetCredentials(GetConfig(gateway));

    /// <summary>The snapshot's stored field values.</summary>
    public IReadOnlyDictionary<string, string> StoredValues => storedValues;
}

/// <summary>Which parts of the payment gateway settings the stored values overlay, for display.</summary>
public sealed class PaymentGatewaySettingsSources
{
    /// <summary>
    /// True only when the stored settings hold the switch.
    /// </summary>
    public bool Enabled { get; init; }

    /// <summary>Whether the stored settings supply the given field.</summary>
    public bool FromInterface(string key) => Keys.Contains(key);

    /// <summary>Every descriptor field the stored settings supply.</summary>
    public IReadOnlySet<string> Keys { get; init; } = new HashSet<string>();

    /// <summary>Stored entries that no current setting defines.</summary>
    public IReadOnlyList<string> InvalidKeys { get; init; } = [];
}
