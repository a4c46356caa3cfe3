/*
 * Builds ASP.NET Core data protectors whose purpose strings come from one enum-to-string mapping,
 * and turns unprotect failures into API errors. Each named Create method passes an enum value to
 * the enum overload of CreateProtector, which looks up a fixed purpose string and calls the
 * provider's string-based CreateProtector. Data protected under one purpose can only be
 * unprotected by a protector created with the same purpose string. Renaming a string in the
 * mapping therefore makes every payload already protected under it unreadable. Protected strings
 * are read back through UnprotectExternal, which reports cryptographic failure as an ApiException.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;

namespace Microsoft.AspNetCore.DataProtection;

public static class DataProtectionProviderExtensions
{
    public static IDataProtector CreateSignatureSessionReturnUrlProtector(this IDataProtectionProvider dataProtectionProvider)
    {
        return dataProtectionProvider.CreateProtector(DataProtectionPurposes.SignatureSessionReturnUrl);
    }

    public static IDataProtector CreateCallbackArgumentProtector(this IDataProtectionProvider dataProtectionProvider)
    {
        return dataProtectionProvider.CreateProtector(DataProtectionPurposes.CallbackArgument);
    }

    public static IDataProtector CreateSignatureStateProtector(this IDataProtectionProvider dataProtectionProvider)
    {
        return dataProtectionProvider.CreateProtector(DataProtectionPurposes.SignatureState);
    }

    public static IDataProtector CreateBlobTokenProtector(this IDataProtectionProvider dataProtectionProvider)
    {
        return dataProtectionProvider.CreateProtector(DataProtectionPurposes.BlobToken);
    }

    public static IDataProtector CreateAuthenticationStateProtector(this IDataProtectionProvider dataProtectionProvider)
    {
        return dataProtectionProvider.CreateProtector(DataProtectionPurposes.AuthenticationState);
    }

    public static IDataProtector CreateRemoteTokenProtector(this IDataProtectionProvider dataProtectionProvider)
    {
        // RemoteToken has no arm in the mapping, so its purpose string is the enum name taken from
        // the default arm.
        return dataProtectionProvider.CreateProtector(DataProtectionPurposes.RemoteToken);
    }

    public static IDataProtector CreateTrustServiceSessionProtector(this IDataProtectionProvider dataProtectionProvider)
    {
        return dataProtectionProvider.CreateProtector(DataProtectionPurposes.TrustServiceSession);
    }

    /// <summary>
    /// Creates a data protector with the specified purpose.
    /// </summary>
    public static IDataProtector CreateProtector(this IDataProtectionProvider dataProtectionProvider, DataProtectionPurposes purpose)
    {
        // Because the argument is the enum, calls in this class bind to this overload and not to
        // the provider's string CreateProtector. The mapped string then reaches the provider's own
        // method.
        return dataProtectionProvider.CreateProtector(getDataProtectionPurpose(purpose));
    }

    static string getDataProtectionPurpose(DataProtectionPurposes purpose)
    {
        // A member without an explicit arm falls back to its enum name; for example, RemoteToken
        // gives "RemoteToken". Adding an arm for an existing member changes its purpose and
        // invalidates its earlier payloads.
        return purpose switch
        {
            DataProtectionPurposes.SignatureSessionReturnUrl => "signature-session-return-url",
            DataProtectionPurposes.CallbackArgument => "signature-session-callback-argument",
            DataProtectionPurposes.SignatureState => "signature-state",
            DataProtectionPurposes.BlobToken => "blob-token",
            DataProtectionPurposes.SignatureSessionState => "signature-session-state",
            DataProtectionPurposes.WebhookSecret => "webhook-secret",
            DataProtectionPurposes.TrustServiceSession => "trust-service-session",
            DataProtectionPurposes.AuthenticationState => "authentication-state",
            _ => purpose.ToString() // default
        };
    }
}

public static class DataProtectorExtensions
{
    /// <summary>
    /// Unprotects the specified data, providing an appropriate exception to be returned to external users.
    /// </summary>
    public static string UnprotectExternal(this IDataProtector dataProtector, string protectedData, ErrorCodesV2? errorCode = null)
    {
        try
        {
            // Only CryptographicException is translated; any other exception from Unprotect
            // propagates unchanged.
            return dataProtector.Unprotect(protectedData);
        }
        catch (System.Security.Cryptography.CryptographicException ex)
        {
            // Any tampered, expired or foreign payload surfaces as an API error, BadState
            // unless the caller chooses another code.
            throw new ApiException(errorCode ?? ErrorCodesV2.BadState, "Bad state", ex);
        }
    }
}
