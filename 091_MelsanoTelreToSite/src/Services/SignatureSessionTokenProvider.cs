/*
 * Issues and checks signature session tokens: a session id and expiry are serialized to JSON and
 * encrypted with an ASP.NET Core data protector, and TryValidate reverses this and checks the
 * expiry.
 */
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Configuration;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;

namespace Melsano.TelreTo.Site.Services;

public class SignatureSessionTokenProvider
{
    private readonly ILogger<SignatureSessionTokenProvider> logger;
    private readonly IOptions<AppGeneralConfig> appConfig;
    private IDataProtector dataProtector;

    public SignatureSessionTokenProvider(IDataProtectionProvider dataProtectionProvider, ILogger<SignatureSessionTokenProvider> logger, IOptions<AppGeneralConfig> appConfig)
    {
        // The purpose string is this class's full name, so only payloads protected under that same
        // purpose can be unprotected here.
        dataProtector = dataProtectionProvider.CreateProtector(typeof(SignatureSessionTokenProvider).FullName!);
        this.logger = logger;
        this.appConfig = appConfig;
    }

    public string Issue(Guid sessionId)
    {
        var data = new TokenData
        {
            SessionId = sessionId,
            ExpiresOn = DateTimeOffset.Now + appConfig.Value.SignatureSessionValidity,
        };
        var str = JsonConvert.SerializeObject(data);
        return dataProtector.Protect(str);
    }

    /// <summary>
    /// There are three outcomes. A token that cannot be unprotected or deserialized returns false
    /// and is logged, not thrown. An expired token returns true with expired set and sessionId left
    /// default. Any other token returns true with its session id. Callers must therefore check
    /// expired, not just the return value.
    /// </summary>
    public bool TryValidate(string? token, out bool expired, out Guid sessionId)
    {
        expired = false;
        sessionId = default;
        try
        {
            var data = JsonConvert.DeserializeObject<TokenData>(dataProtector.Unprotect(token!));
            if (DateTimeOffset.Now > data!.ExpiresOn)
            {
                expired = true;
                return true;
            }
            expired = false;
            sessionId = data.SessionId;
            return true;
        }
        catch (Exception ex)
        {
            logger.LogInformation(EventIds.BadSignatureSessionToken, ex, "Received invalid signature session token");
            return false;
        }
    }

    private class TokenData
    {
        [JsonProperty("sid")]
        public Guid SessionId { get; set; }

        [JsonIgnore]
        public DateTimeOffset ExpiresOn { get; set; }

        /// <summary>
        /// Only UTC ticks are serialized. Reading them back gives an offset of zero, which keeps
        /// the same instant for the expiry comparison.
        /// </summary>
        [JsonProperty("exp")]
        public long ExpiresOnUtcTicks { get { return ExpiresOn.UtcTicks; } set { ExpiresOn = new DateTimeOffset(value, TimeSpan.Zero); } }
    }
}
