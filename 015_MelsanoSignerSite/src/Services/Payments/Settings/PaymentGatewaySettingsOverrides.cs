namespace Melsano.Signer.Site.Services.Payments.Settings;

/// <summary>
/// The values the stored settings overlay on the configuration — the payment switch and the
/// gateway fields; each absent key falls through to the configuration.
/// </summary>
public sealed class PaymentGatewaySettingsOverrides
{
    /// <summary>The stored payment switch; absent when the configuration decides it.</summary>
    public bool? Enabled { get; set; }

    /// <summary>Stored keys the current descriptors don't define.</summary>
    public IReadOnlyList<string> InvalidKeys { get; set; } = [];

    /// <summary>Field values keyed on the setting key; one descriptor field per key.</summary>
    public Dictionary<string, string> Values { get; init; } = [];

    /// <summary>
    /// An absent key and a removed key read alike, as null.
    /// </summary>
    public string? Get(string key) => Values.TryGetValue(key, out string? value) ? value : null;

    /// <summary>
    /// Null removes the key instead of storing null. Values therefore never holds null, and
    /// Sources.Keys counts only supplied fields.
    /// </summary>
    public void Set(string key, string? value)
    {
        if (value is null)
            Values.Remove(key);
        else
            Values[key] = value;
    }
}
