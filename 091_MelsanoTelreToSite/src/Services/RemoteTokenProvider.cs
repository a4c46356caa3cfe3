using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using Melsano.Spa.Engine;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Logging;

namespace Melsano.TelreTo.Site.Services;

/// <summary>
/// This class encodes and decodes the token sent to clients who call an endpoint with an imprecise (=wide) authorization.<br />
/// So far the only instance is the debug remote signature during SPA user authentication, since the client, already with their OTP in hand
/// may not have yet created a remote state id in order for the SPA user authentication, which would be rendered moot. The verification of
/// the user's OTP only shows that the user has the ability to sign with their remote certificate (may not be true, since the OTP may
/// have been stolen
/// </summary>
public class RemoteTokenProvider
{
    public RemoteTokenProvider(ILogger<RemoteTokenProvider> logger, IDataProtectionProvider dataProtectionProvider)
    {
        this.logger = logger;
        this.dataProtectionProvider = dataProtectionProvider;
    }

    private IDataProtector getProtector() => dataProtectionProvider.CreateRemoteTokenProtector();
    private readonly ILogger<RemoteTokenProvider> logger;
    private readonly IDataProtectionProvider dataProtectionProvider;

    /// <summary>
    /// The state is appended without protection, so it travels readable inside the token.
    /// </summary>
    public string IssueAuthentication(string state) => EnumEncoding.GetCode(RemoteTokenTypes.AuthenticationState) + state; // may be empty, never null

    public string IssueRemoteStateId(Guid id) => EnumEncoding.GetCode(RemoteTokenTypes.RemoteSignatureStateId) + getProtector().Protect(id.ToString());

    /// <summary>
    /// The first character is the token type code and the rest is the payload. Any failure,
    /// including an empty token, is logged and gives false. On false the out values are defaults,
    /// except that type may already hold the decoded code.
    /// </summary>
    public bool TryValidate(string token, out RemoteTokenTypes type, out Guid remoteSignatureId, out string? state)
    {
        state = null;
        type = default;
        remoteSignatureId = default;
        try
        {
            // On an empty token this range throws, and the catch below treats that as an invalid
            // token.
            type = EnumEncoding.GetValue<RemoteTokenTypes>(token[..1]);
            if (type == RemoteTokenTypes.AuthenticationState)
            {
                state = token[1..];
            }
            else
            {
                // Every type other than AuthenticationState is read as a protected Guid string, so
                // unprotecting or parsing it can throw here.
                remoteSignatureId = new Guid(getProtector().UnprotectExternal(token[1..], ErrorCodesV2.UnexpectedRemoteSignatureToken));
            }

            return true;
        }
        catch (Exception ex)
        {
            logger.LogInformation(EventIds.RemoteTokenValidationExceptionCaught, ex, "An exception occurred while validating the remote token {Token}", token);
            return false;
        }
    }

    public void EnsureValidToken(string token, out RemoteTokenTypes type, out Guid remoteSignatureId, out string? state)
    {
        if (!TryValidate(token, out type, out remoteSignatureId, out state))
        {
            throw new ApiException(ErrorCodesV2.InvalidRemoteSignatureToken, "Bad remote token");
        }
    }

    /// <returns>A non-null state string. May be empty</returns>
    public string GetAuthenticationState(string token)
    {
        EnsureValidToken(token, out var type, out var _, out var state);
        if (type != RemoteTokenTypes.AuthenticationState)
        {
            throw new ApiException(ErrorCodesV2.WrongRemoteSignatureToken, $"Unsuitable remote token (expected {RemoteTokenTypes.AuthenticationState}, received {type})");
        }

        // The state is never null at this point, because token[1..] always yields a string,
        // possibly empty.
        return state!;
    }

    public Guid GetRemoteSignatureStateId(string token)
    {
        EnsureValidToken(token, out var type, out var remoteSignatureId, out var _);
        if (type != RemoteTokenTypes.RemoteSignatureStateId)
        {
            throw new ApiException(ErrorCodesV2.WrongRemoteSignatureToken, $"Unsuitable remote token (expected {RemoteTokenTypes.RemoteSignatureStateId}, received {type})");
        }

        return remoteSignatureId;
    }
}
