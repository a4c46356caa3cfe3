using Melsano.Signer.Api;
using Melsano.Signer.Site.Classes;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Services.Payments.Settings;

/// <summary>
/// The typed settings of one payment gateway: the fields it declares, each overlaid on a copy of the
/// gateway's option group. The option group stays the initial source; the stored values decide every
/// later read.
/// </summary>
public abstract class PaymentGatewaySettingsDescriptor<TConfig>(IOptions<TConfig> options) : IPaymentGatewaySettingsDescriptor where TConfig : class, new()
{
    /// <summary>
    /// Declaration order is kept here and is the order Apply and Describe walk. The account key
    /// field is listed here but never gets an overlay.
    /// </summary>
    readonly List<GatewaySettingField> fields = [];
    /// <summary>
    /// Keyed on the setting key. Add throws for a key declared twice in one descriptor, so a
    /// repeated Text, Secret or Flag fails when it is declared.
    /// </summary>
    readonly Dictionary<string, Action<TConfig, string>> overlays = [];

    /// <summary>The gateway's fields, in the order they were declared.</summary>
    public IReadOnlyList<GatewaySettingField> Fields => fields;

    public abstract PaymentGatewayTypes Gateway { get; }

    /// <summary>The field holding the gateway's stored account key, if it declares one.</summary>
    public GatewaySettingField? StoredAccountKeyField { get; private set; }

    protected abstract string? GetActiveKey(TConfig config);

    /// <summary>
    /// The stored account key has no overlay, so its value never reaches the composed config. It
    /// arrives here only through values.
    /// </summary>
    protected abstract string? GetAccountKey(TConfig config, IReadOnlyDictionary<string, string> values);

    protected abstract GatewayCredentials? GetCredentials(TConfig config);

    /// <summary>The gateway's account key field. It has no overlay; its stored value is kept as it is.</summary>
    protected void StoredAccountKey(SettingKey<string> key)
    {
        StoredAccountKeyField = new GatewaySettingField(key.Key, GatewaySettingKinds.Text, isStoredAccountKey: true);
        fields.Add(StoredAccountKeyField);
    }

    protected void Text(SettingKey<string> key, Action<TConfig, string> overlay) => Add(new GatewaySettingField(key.Key, GatewaySettingKinds.Text), overlay);

    protected void Secret(SettingKey<string> key, Action<TConfig, string> overlay) => Add(new GatewaySettingField(key.Key, GatewaySettingKinds.Secret), overlay);

    /// <summary>A boolean field; its stored text is parsed before it is overlaid.</summary>
    protected void Flag(SettingKey<bool?> key, Action<TConfig, bool> overlay) =>
        Add(new GatewaySettingField(key.Key, GatewaySettingKinds.Flag), (config, value) => overlay(config, bool.Parse(value)));

    private void Add(GatewaySettingField field, Action<TConfig, string> overlay)
    {
        fields.Add(field);
        // Throws ArgumentException if this descriptor already declared the key.
        overlays.Add(field.Key, overlay);
    }

    /// <summary>The gateway's option group with every overlaid value applied — always a copy, so the values read at startup stay untouched.</summary>
    public TConfig Compose(IReadOnlyDictionary<string, string> values)
    {
        // Overlays write into this copy only. The copy is shallow, so an overlay that changed a
        // nested object would still reach options.Value.
        TConfig config = ShallowCopy<TConfig>.Of(options.Value);

        foreach ((string key, Action<TConfig, string> overlay) in overlays)
        {
            // Only an absent or null value falls through to the option group. An empty string is
            // still overlaid.
            if (values.TryGetValue(key, out string? value) && value is not null)
            {
                // A Flag overlay runs bool.Parse, so stored text other than true/false makes the
                // whole Compose throw.
                overlay(config, value);
            }
        }

        return config;
    }

    /// <summary>The account key of a <see cref="Compose"/>d option group; by default the one <see cref="GetAccountKey"/> reads.</summary>
    protected virtual Task<string?> ResolveAccountKeyAsync(TConfig config, IReadOnlyDictionary<string, string> values, IPaymentGatewayCredentialValidator validator, CancellationToken ct)
    {
        // The default ignores validator and ct. An override can use them when the key must be
        // looked up.
        return Task.FromResult(GetAccountKey(config, values));
    }

    object IPaymentGatewaySettingsDescriptor.Compose(IReadOnlyDictionary<string, string> values) => Compose(values);

    /// <summary>
    /// The cast throws InvalidCastException unless config is the TConfig this descriptor's Compose
    /// returned.
    /// </summary>
    Task<string?> IPaymentGatewaySettingsDescriptor.ResolveAccountKeyAsync(object config, IReadOnlyDictionary<string, string> values, IPaymentGatewayCredentialValidator validator, CancellationToken ct) => ResolveAccountKeyAsync((TConfig)config, values, validator, ct);

    string? IPaymentGatewaySettingsDescriptor.GetActiveKey(object config) => GetActiveKey((TConfig)config);

    string? IPaymentGatewaySettingsDescriptor.GetAccountKey(object config, IReadOnlyDictionary<string, string> values) => GetAccountKey((TConfig)config, values);

    GatewayCredentials? IPaymentGatewaySettingsDescriptor.GetCredentials(object config) => GetCredentials((TConfig)config);
}
