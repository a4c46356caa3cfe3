using Melsano.Signer.Api;
using Melsano.Signer.Site.Business;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.Options;
using OtpNet;

namespace Melsano.Signer.Site.Services.Authenticator;

/// <summary>
/// Authenticator app (TOTP) of a user: the secret kept in User.AuthenticatorSecret, the otpauth URI
/// the app reads from a QR code, and the check of a code the user types.
/// </summary>
public class AuthenticatorService(IOptions<GeneralConfig> generalConfig, ExceptionBuilder exception)
{
    public string GenerateSecret() => Base32Encoding.ToString(KeyGeneration.GenerateRandomKey(20));

    public string GetUri(string identifier, string emailAddress, string secret)
        => new OtpUri(OtpType.Totp, secret, emailAddress ?? identifier, generalConfig.Value.SiteName).ToString();

    /// <summary>
    /// Accepts the code of the current 30-second window or of the one before or after it.
    /// </summary>
    public Task ValidateAuthenticatorCodeAsync(string code, string secret)
    {
        var valid = !string.IsNullOrEmpty(code) && !string.IsNullOrEmpty(secret)
            && new Totp(Base32Encoding.ToBytes(secret)).VerifyTotp(code.Trim(), out _, new VerificationWindow(1, 1));
        exception.Assert(valid, ErrorCodes.AuthenticatorValidationFailed);
        return Task.CompletedTask;
    }
}
