/*
 * Checks a root password against the configured hash with ASP.NET Core Identity's password hasher.
 * It also issues and checks root tokens, each a data-protected JSON record holding only an expiry
 * time. Every public method first checks the enabled rule, which needs both the flag and a stored
 * hash. When root login is disabled, checks return false and issuing throws.
 */
using System.Security.Cryptography;
using Melsano.Spa.Engine.Configuration;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;

namespace Melsano.Spa.Engine.Services;

/// <summary>
/// Root password login, for running without a sign-in server. It is off unless General:RootAuthenticationEnabled
/// is set and General:RootPasswordHash holds a hash made by the "hash-root-password" command.
/// </summary>
public class RootAuthenticationService<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TEntityTypes, TErrorCodes, TRoles, TRootRoles>
    : IRootAuthenticationService
    where TUser : class, new()
{
    private class RootToken
    {
        public DateTimeOffset ExpiresOn { get; set; }
    }

    private readonly IOptions<GeneralConfig> generalConfig;
    private readonly IPasswordHasher<TUser> passwordHasher;
    private readonly IDataProtector dataProtector;
    private readonly ILogger logger;

    public RootAuthenticationService(IOptions<GeneralConfig> generalConfig, IPasswordHasher<TUser> passwordHasher,
        IDataProtectionProvider dataProtectionProvider, ILoggerFactory loggerFactory)
    {
        this.generalConfig = generalConfig;
        this.passwordHasher = passwordHasher;
        // The protector's purpose is the interface's full name. Only a protector with this same
        // purpose, under the same key ring, can unprotect these tokens.
        dataProtector = dataProtectionProvider.CreateProtector(typeof(IRootAuthenticationService).FullName!);
        logger = loggerFactory.CreateLogger(GetType());
    }

    private bool enabled => generalConfig.Value.RootAuthenticationEnabled && !string.IsNullOrEmpty(generalConfig.Value.RootPasswordHash);

    public bool ValidatePassword(string password)
    {
        if (!enabled || string.IsNullOrEmpty(password))
        {
            return false;
        }
        // A fresh TUser is passed to the hasher. Only Failed is rejected, so SuccessRehashNeeded
        // also counts as a match.
        return passwordHasher.VerifyHashedPassword(new TUser(), generalConfig.Value.RootPasswordHash!, password) != PasswordVerificationResult.Failed;
    }

    public (string Token, DateTimeOffset ExpirationDate) IssueToken()
    {
        if (!enabled)
        {
            throw new InvalidOperationException("Root authentication is disabled");
        }
        // The expiry is the local clock plus EngineConstants.ValidityForRootToken. The returned
        // date is the same value that is sealed inside the token.
        var token = new RootToken { ExpiresOn = DateTimeOffset.Now + EngineConstants.ValidityForRootToken };
        return (dataProtector.Protect(JsonConvert.SerializeObject(token)), token.ExpiresOn);
    }

    public bool ValidateToken(string token)
    {
        if (!enabled)
        {
            return false;
        }
        try
        {
            // A tampered or foreign token makes Unprotect throw CryptographicException, which is
            // logged and gives false. A token checked at exactly its expiry instant still passes.
            // Other exception types are not caught here.
            var rootToken = JsonConvert.DeserializeObject<RootToken>(dataProtector.Unprotect(token));
            return rootToken != null && DateTimeOffset.Now <= rootToken.ExpiresOn;
        }
        catch (CryptographicException ex)
        {
            logger.LogWarning(ex, "Received invalid root token");
            return false;
        }
    }
}
