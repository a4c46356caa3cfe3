using Melsano.Signer.Api;
using Melsano.Signer.Site.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Services.Payments.Settings;

/// <summary>
/// The effective payment gateway settings by snapshot: every descriptor overlays its option group
/// with the stored values. A refresh re-reads the store and replaces the overrides in one write,
/// so readers never see a partial update.
/// </summary>
public class PaymentGatewaySettingsProvider(
    IOptions<PaymentGatewayConfig> generalOptions,
    PaymentGatewaySettingsDescriptors descriptors,
    IServiceScopeFactory scopeFactory) : IPaymentGatewaySettingsProvider
{
    /// <summary>
    /// One permit. Only refreshes are serialized, and Get takes no lock.
    /// </summary>
    readonly SemaphoreSlim refreshLock = new(1, 1);
    /// <summary>
    /// Volatile, so readers on other threads see the latest reference. Each Get reads it once, so a
    /// snapshot never mixes two loads.
    /// </summary>
    volatile PaymentGatewaySettingsOverrides overrides = new();

    /// <summary>A snapshot of the current overrides.</summary>
    public PaymentGatewaySettings Get() => Compose(overrides);

    /// <summary>A snapshot of the given overrides; none counts as empty.</summary>
    public PaymentGatewaySettings Compose(PaymentGatewaySettingsOverrides current)
    {
        current ??= new PaymentGatewaySettingsOverrides();

        // Copied so the stored switch never changes the options value.
        PaymentGatewayConfig general = ShallowCopy<PaymentGatewayConfig>.Of(generalOptions.Value);
        // With no stored switch the configuration value stands. A stored false turns payments off
        // even when the configuration says true.
        general.Enabled = current.Enabled ?? general.Enabled;

        var sources = new PaymentGatewaySettingsSources {
            Enabled = current.Enabled is not null,
            Keys = descriptors.Fields.Select(f => f.Key).Where(k => current.Get(k) is not null).ToHashSet(),
            InvalidKeys = current.InvalidKeys ?? []
        };

        return new PaymentGatewaySettings(general, descriptors, sources, current.Values);
    }
    
    /// <summary>Re-reads the store in a fresh scope; `SemaphoreSlim` serializes overlapping refreshes.</summary>
    public async Task RefreshAsync(CancellationToken ct = default)
    {
        // The wait sits outside the try. A cancelled wait throws before acquiring, so it never
        // releases a permit it does not hold.
        await refreshLock.WaitAsync(ct);

        try
        {
            using IServiceScope scope = scopeFactory.CreateScope();

            // The store comes from the new scope and is disposed with it, so it lives only for
            // this one load.
            IPaymentGatewaySettingsStore store = scope.ServiceProvider.GetRequiredService<IPaymentGatewaySettingsStore>();
            // A null load counts as empty overrides. If LoadAsync throws, the previous overrides
            // stay in place.
            overrides = await store.LoadAsync(ct) ?? new PaymentGatewaySettingsOverrides();
        }
        finally
        {
            refreshLock.Release();
        }
    }

}
