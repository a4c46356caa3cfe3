using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Services.Payments.Settings;

/// <summary>
/// Every payment gateway's descriptor, assembled by dependency injection: the descriptors by
/// gateway and their fields flattened, each gateway and each setting key present once.
/// </summary>
public sealed class PaymentGatewaySettingsDescriptors
{
    readonly IReadOnlyDictionary<PaymentGatewayTypes, IPaymentGatewaySettingsDescriptor> byGateway;

    /// <summary>Descriptors in the enum's own order, whatever the injection sequence.</summary>
    public PaymentGatewaySettingsDescriptors(IEnumerable<IPaymentGatewaySettingsDescriptor> descriptors)
    {
        // Enum ordering uses the underlying numeric values and is stable.
        All = [.. descriptors.OrderBy(d => d.Gateway)];

        // Grouping before building the dictionary: a duplicate names its gateway rather than raising the dictionary's generic error.
        if (All.GroupBy(d => d.Gateway).FirstOrDefault(g => g.Count() > 1) is { } duplicate)
            throw new InvalidOperationException($"Payment gateway {duplicate.Key} has more than one settings descriptor");

        // Duplicates were rejected above, so each gateway maps to exactly one descriptor.
        byGateway = All.ToDictionary(d => d.Gateway);

        // Fields follow gateway order, then declaration order within each gateway.
        Fields = [.. All.SelectMany(d => d.Fields)];

        // Each setting key is named once — a clash would read one gateway's value into another's composition.
        if (Fields.GroupBy(f => f.Key).FirstOrDefault(g => g.Count() > 1) is { } duplicateKey)
            throw new InvalidOperationException($"Payment gateway setting {duplicateKey.Key} is described more than once");
    }

    /// <summary>Every descriptor, in gateway order.</summary>
    public IReadOnlyList<IPaymentGatewaySettingsDescriptor> All { get; }

    /// <summary>Every field of every descriptor, in order — each key named once across all gateways.</summary>
    public IReadOnlyList<GatewaySettingField> Fields { get; }

    /// <summary>
    /// The ! only silences the nullable warning. On false, descriptor is null.
    /// </summary>
    public bool TryGet(PaymentGatewayTypes gateway, out IPaymentGatewaySettingsDescriptor descriptor) => byGateway.TryGetValue(gateway, out descriptor!);

    public IPaymentGatewaySettingsDescriptor Get(PaymentGatewayTypes gateway) => TryGet(gateway, out IPaymentGatewaySettingsDescriptor descriptor) ? descriptor : throw new InvalidOperationException($"Payment gateway {gateway} has no settings descriptor");
}
