/*
 * Checks that root password and root token validation both depend on RootAuthenticationEnabled. It
 * uses a real Identity password hash and an in-memory data protection provider.
 */
using Melsano.Spa.Engine.Commands;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Xunit;

namespace Engine.Tests;

public class RootAuthenticationTests
{
    public class TestUser { }

    /// <summary>
    /// The type arguments unused here are filled with object and int. Only the user type matters,
    /// because the password hasher is typed on it.
    /// </summary>
    private static RootAuthenticationService<object, object, TestUser, object, object, int, int, int, int> service(GeneralConfig config)
        => new(Options.Create(config), new PasswordHasher<TestUser>(), new EphemeralDataProtectionProvider(), NullLoggerFactory.Instance);

    [Fact]
    public void RootLogin_WorksOnlyWhenTurnedOn()
    {
        var hash = new PasswordHasher<TestUser>().HashPassword(new TestUser(), "s3cret");

        var on = service(new GeneralConfig { RootAuthenticationEnabled = true, RootPasswordHash = hash });
        Assert.True(on.ValidatePassword("s3cret"));
        Assert.False(on.ValidatePassword("wrong"));
        var (token, _) = on.IssueToken();
        Assert.True(on.ValidateToken(token));

        // Same hash with the switch left at its default: the right password and a token issued by
        // the enabled service are both refused.
        var off = service(new GeneralConfig { RootPasswordHash = hash });
        Assert.False(off.ValidatePassword("s3cret"));
        Assert.False(off.ValidateToken(token));
    }
}
