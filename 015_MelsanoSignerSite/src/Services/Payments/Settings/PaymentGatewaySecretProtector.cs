using IdentityModel;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.WebUtilities;
using System.Text;

namespace Melsano.Signer.Site.Services.Payments.Settings;

/// <summary>
/// Protection of payment gateway secrets stored in the database through the application's data
/// protection stack (`IDataProtectionProvider`). A distinct purpose keeps these values apart from
/// any other data the stack protects.
/// </summary>
public class PaymentGatewaySecretProtector
{
    /// <summary>
    /// The purpose is part of the key derivation. Changing it makes every stored secret fail to
    /// unprotect.
    /// </summary>
    public const string Purpose = "Melsano.Signer.PaymentGatewaySettings";

    readonly IDataProtector protector;

    public PaymentGatewaySecretProtector(IDataProtectionProvider dataProtectionProvider)
    {
        // Protect encodes with IdentityModel's Base64Url and Unprotect decodes with WebEncoders.
        // Both use the unpadded URL-safe alphabet, so the pair round-trips.
        protector = dataProtectionProvider.CreateProtector(Purpose);
    }

    /// <summary>UTF-8 → the data-protection protection → base64url string.</summary>
    public string Protect(string plain) => Base64Url.Encode(protector.Protect(Encoding.UTF8.GetBytes(plain)));

    /// <summary>The reverse of <see cref="Protect"/>; throws if the protected value came from another key or is corrupt.</summary>
    public string Unprotect(string protectedValue) => Encoding.UTF8.GetString(protector.Unprotect(WebEncoders.Base64UrlDecode(protectedValue)));
}
