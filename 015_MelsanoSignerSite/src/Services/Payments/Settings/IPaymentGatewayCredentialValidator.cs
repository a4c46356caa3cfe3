using System.Threading;
using System.Threading.Tasks;
using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Services.Payments.Settings;

/// <summary>
/// Validates payment gateway credentials by making a real, harmless API call against the provider.
/// </summary>
public interface IPaymentGatewayCredentialValidator
{
    /// <summary>
    /// The gateway type whose credentials this validator checks.
    /// </summary>
    PaymentGatewayTypes Gateway { get; }

    /// <summary>
    /// Validate credentials with a real, harmless call against the provider, returning a
    /// <see cref="CredentialValidationResult"/>.
    /// </summary>
    Task<CredentialValidationResult> ValidateAsync(GatewayCredentials credentials, CancellationToken ct = default);

    /// <summary>
    /// Whether the provider account that owns the given gateway invoice matches the account the supplied
    /// credentials belong to. Returns <c>true</c> / <c>false</c> when determined, else <c>null</c>.
    /// </summary>
    Task<bool?> OwnsAsync(GatewayCredentials credentials, string gatewayInvoiceKey, string gatewayCustomerKey, CancellationToken ct = default);
}
