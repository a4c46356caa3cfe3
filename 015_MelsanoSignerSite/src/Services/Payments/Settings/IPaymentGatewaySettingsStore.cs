using System.Threading;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Services.Payments.Settings;

/// <summary>
/// Persistence for admin-managed payment-gateway overrides.
/// </summary>
public interface IPaymentGatewaySettingsStore
{
    /// <summary>
    /// Returns the admin overrides that the settings provider applies to the baseline.
    /// </summary>
    Task<PaymentGatewaySettingsOverrides> LoadAsync(CancellationToken ct = default);
}
