using System.Threading;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Services.Payments.Settings;

/// <summary>
/// Resolves <see cref="PaymentGatewaySettings"/>: loads admin overrides, applies them to the
/// baseline, and hands gateways an already-composed snapshot.
/// </summary>
public interface IPaymentGatewaySettingsProvider
{
    /// <summary>The current effective settings.</summary>
    PaymentGatewaySettings Get();

    /// <summary>
    /// Compose the effective settings from the baseline and the supplied overrides.
    /// </summary>
    PaymentGatewaySettings Compose(PaymentGatewaySettingsOverrides overrides);

    /// <summary>Re-read overrides from the store and recompose.</summary>
    Task RefreshAsync(CancellationToken ct = default);
}
