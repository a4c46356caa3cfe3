namespace Melsano.Signer.Site.Services.Payments.Settings;

/// <summary>One value a save or reset changes: its setting key, its value before and its value after. A secret's values are masked.</summary>
internal sealed class PaymentGatewaySettingChange
{
    public string? Field { get; init; }

    public string? From { get; init; }

    public string? To { get; init; }
}

/// <summary>What a save wrote to one setting: a value, or the removal of the stored one.</summary>
internal sealed class GatewaySettingEdit
{
    public string? Value { get; init; }

    public bool Remove { get; init; }
}

/// <summary>
/// Mask examples: "abcdefgh" gives "****efgh", while "abcd" and "ab" both give "****".
/// </summary>
internal static class PaymentGatewaySettingsChanges
{
    /// <summary>Masks a secret, showing at most its last four characters; `null` when there is no secret.</summary>
    public static string? Mask(string? secret) => string.IsNullOrEmpty(secret) ? null : $"****{(secret.Length > 4 ? secret[^4..] : "")}";

    /// <summary>Applies one save: every descriptor field gets its edited value, or none when the edit removes or empties it.</summary>
    public static PaymentGatewaySettingsOverrides Apply(PaymentGatewaySettingsOverrides stored, bool? enabled, IReadOnlyDictionary<string, GatewaySettingEdit> edits, PaymentGatewaySettingsDescriptors descriptors)
    {
        // Only the request's switch is used, and stored.Enabled is not carried over. InvalidKeys
        // starts empty, and stored keys that no descriptor defines are dropped.
        var updated = new PaymentGatewaySettingsOverrides { Enabled = enabled };

        foreach (GatewaySettingField descriptor in descriptors.Fields)
        {
            // A field missing from the edits acts as an empty edit: a plain field is cleared and a
            // secret is kept.
            GatewaySettingEdit edit = edits.TryGetValue(descriptor.Key, out GatewaySettingEdit? requested) ? requested : new GatewaySettingEdit();

            // The stored account key keeps its stored value; secrets keep theirs unless their edit writes or removes them.
            updated.Set(descriptor.Key, descriptor.IsStoredAccountKey ? stored.Get(descriptor.Key)
                : descriptor.Kind == GatewaySettingKinds.Secret ? Secret(edit.Value, edit.Remove, stored.Get(descriptor.Key))
                : EmptyToNull(edit.Value));
        }

        return updated;
    }

    /// <summary>The reset: every field's stored value removed, so the configuration decides once more.</summary>
    public static PaymentGatewaySettingsOverrides RestoreDefaults(PaymentGatewaySettingsOverrides stored, PaymentGatewaySettingsDescriptors descriptors) => Apply(stored, enabled: null, descriptors.Fields.ToDictionary(f => f.Key, _ => new GatewaySettingEdit { Remove = true }), descriptors);

    /// <summary>A secret a save asks to remove is removed; a save that doesn't carry the secret keeps the stored one. Removing wins over a write.</summary>
    public static string? Secret(string? requested, bool remove, string? stored) => remove ? null : requested is null ? stored : EmptyToNull(requested);

    /// <summary>
    /// Empty counts as absent, so an emptied field stores nothing. For a secret, only null keeps
    /// the stored value. An empty string clears it.
    /// </summary>
    public static string? EmptyToNull(string? value) => string.IsNullOrEmpty(value) ? null : value;

    /// <summary>Differences between the stored and the desired values: secrets masked, the rest displayed; what isn't changing isn't listed.</summary>
    public static List<PaymentGatewaySettingChange> Describe(PaymentGatewaySettingsOverrides stored, PaymentGatewaySettingsOverrides desired, PaymentGatewaySettingsDescriptors descriptors)
    {
        var changes = new List<PaymentGatewaySettingChange>();

        // Equals compares the boxed bool? values by value, and null equals null. True is shown as
        // "True".
        void Plains(string field, object? from, object? to)
        {
            if (!Equals(from, to))
                changes.Add(new PaymentGatewaySettingChange { Field = field, From = from?.ToString(), To = to?.ToString() });
        }

        void Secrets(string field, string? from, string? to)
        {
            // The raw values are compared, so a changed secret is listed even when both masks look
            // alike ("ab" and "cd" both mask to "****").
            if (from != to)
                changes.Add(new PaymentGatewaySettingChange { Field = field, From = Mask(from), To = Mask(to) });
        }

        // The switch is listed first under a fixed name, followed by the fields in descriptor
        // order.
        Plains("Enabled", stored.Enabled, desired.Enabled);

        foreach (GatewaySettingField descriptor in descriptors.Fields)
        {
            if (descriptor.Kind == GatewaySettingKinds.Secret)
                Secrets(descriptor.Key, stored.Get(descriptor.Key), desired.Get(descriptor.Key));
            else
                Plains(descriptor.Key, stored.Get(descriptor.Key), desired.Get(descriptor.Key));
        }

        return changes;
    }
}
