/*
 * Unit checks that need no host or database. They cover how a notification's status derives from
 * its send date and an explicit block, and that every engine event type maps by name to a site
 * event type. They also cover how identifier scope settings are resolved from the general
 * identifier type, per-address throttling of document key queries, and CPF/CNPJ validation and
 * normalization.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services.IdentifierHandlers;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.Options;
using Xunit;

namespace Signer.Tests;

/// <summary>
/// Rules of the site's entities and settings that the jobs rest on.
/// </summary>
public class SiteRulesTests
{
    [Fact]
    public void NotificationStatusFollowsSendDateAndBlock()
    {
        // With no SendDate a new notification is planned to send; setting SendDate alone makes it
        // Sent.
        var notification = new Notification();
        Assert.Equal(NotificationStatus.PlannedToSend, notification.Status);

        notification.SendDate = DateTimeOffset.UtcNow;
        Assert.Equal(NotificationStatus.Sent, notification.Status);

        // An explicit Blocked status reads back as code "BLK" and sets ShouldBeBlocked.
        notification.Status = NotificationStatus.Blocked;
        Assert.Equal("BLK", notification.StatusCode);
        Assert.True(notification.ShouldBeBlocked);
    }

    [Fact]
    public void EveryEngineEventHasASignerEventOfItsName()
    {
        // The engine records its events in the site's event types by name; a missing name throws.
        foreach (var engineEvent in Enum.GetValues<Melsano.Spa.Api.CommonEventTypes>())
            Assert.True(Enum.IsDefined(Melsano.Spa.Api.EnumConversion.TransformEnum<Melsano.Spa.Api.CommonEventTypes, EventTypes>(engineEvent)), engineEvent.ToString());
    }

    /// <summary>
    /// Runs the configurator with a general identifier type of Cpf and default OIDC settings, then
    /// returns the same options instance it changed.
    /// </summary>
    private static IdentifierScopeConfig configure(IdentifierScopeConfig options)
    {
        var general = Options.Create(new AppGeneralConfig { IdentifierType = IdentifierTypes.Cpf });
        new IdentifierScopeConfigConfigurator(general, Options.Create(new OidcConfig())).Configure(options);
        return options;
    }

    [Fact]
    public void IdentifierScopeTakesTheLegacyTypeAndRefusesInconsistentSettings()
    {
        // Although "Passport,Cpf" is listed, the result is Cpf alone, both as the allowed set and
        // as the default, taken from the general type.
        var single = configure(new IdentifierScopeConfig { AllowedIdentifierTypes = "Passport,Cpf" });
        Assert.Equal(IdentifierTypes.Cpf, single.GetDefaultIdentifierType());
        Assert.Equal([IdentifierTypes.Cpf], single.GetAllowedIdentifierTypes());

        // Requiring at least one identifier, with everything else left at defaults, makes
        // Configure throw instead of returning.
        Assert.Throws<InvalidOperationException>(() => configure(new IdentifierScopeConfig { RequireAtLeastOneIdentifier = true }));
    }
}

public class SiteThrottlingTests
{
    [Fact]
    public void DocumentKeyQueriesPastTheLimitAreRefusedPerAddress()
    {
        // Limit 2 per 60 s: the first two queries from an address pass and the third from the same
        // address is refused.
        var config = new ThrottlingConfig { DocumentKeyThrottling = new ThrottlingParameters { Enabled = true, Limit = 2, IntervalInSeconds = 60 } };
        var throttling = new Melsano.Signer.Site.Services.ThrottlingService(
            new Microsoft.Extensions.Caching.Memory.MemoryCache(new Microsoft.Extensions.Caching.Memory.MemoryCacheOptions()),
            Options.Create(config), Microsoft.Extensions.Logging.Abstractions.NullLogger<Melsano.Signer.Site.Services.ThrottlingService>.Instance);

        throttling.ProtectDocumentKeyQuery("10.0.0.1");
        throttling.ProtectDocumentKeyQuery("10.0.0.1");
        var refused = Assert.ThrowsAny<Exception>(() => throttling.ProtectDocumentKeyQuery("10.0.0.1"));
        // The exception is matched by its type name only.
        Assert.Equal("TooManyRequestsException", refused.GetType().Name);
        throttling.ProtectDocumentKeyQuery("10.0.0.2"); // another address counts apart
    }

    [Fact]
    public void CpfHandlerChecksTheVerifierDigitsOfCpfAndCnpj()
    {
        var handler = new CpfHandler(Options.Create(new AppGeneralConfig()), Options.Create(new GeneralConfig()));

        // The CPF verifier digits of 123456789 are 09. The first is 0 because the weighted sum
        // 1·10+2·9+…+9·2 = 210 leaves a remainder of 1 mod 11, below 2. The second is 9 because
        // 1·11+2·10+…+9·3+0·2 = 255 leaves 2, and 11−2 = 9. Punctuation does not matter.
        Assert.True(handler.IsValid("123.456.789-09"));
        Assert.True(handler.IsValid("12345678909"));
        Assert.False(handler.IsValid("123.456.789-10"));
        // The verifier digits are consistent here, yet a CPF made of one repeated digit is
        // refused.
        Assert.False(handler.IsValid("111.111.111-11"));
        Assert.True(handler.IsValidCompanyIdentifier("11.222.333/0001-81"));
        Assert.False(handler.IsValidCompanyIdentifier("11.222.333/0001-82"));
        // Normalizing strips the dots and the dash, leaving the eleven digits.
        Assert.Equal("12345678909", handler.NormalizeIdentifier("123.456.789-09"));
    }
}
