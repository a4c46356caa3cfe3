/*
 * Tests the service registration behind AddGrantId in both of its modes. Each test builds a fresh
 * provider and resolves the services from a scope. With Enabled false, the registration yields the
 * Disabled implementations, whose members throw GrantIdDisabledException. With Enabled true, it
 * yields the working services, pointed at a local GrantIdServer through AuthServerUri and the app
 * id and secret. Each test owns its server and provider and disposes both through using
 * declarations.
 */
using Grant.Id.Api;
using Grant.Id.Client;
using Grant.Id.Client.AspNetCore;
using Microsoft.Extensions.DependencyInjection;
using StandIns;

namespace Clients.Tests;

public class GrantIdTests
{
    /// <summary>
    /// The options delegate is registered before AddGrantId runs, and the registration reads it
    /// through the options system. Every test gets its own provider, so settings never carry over
    /// between tests.
    /// </summary>
    private static ServiceProvider Build(Action<GrantIdOptions> configure)
    {
        var services = new ServiceCollection();
        services.Configure(configure);
        services.AddGrantId();
        return services.BuildServiceProvider();
    }

    [Fact]
    public async Task AddGrantId_Disabled_ResolvesDisabledServicesThatThrow()
    {
        // Only Enabled is set, with no server address or credentials. All three services must
        // still resolve without them.
        using var provider = Build(o => o.Enabled = false);
        using var scope = provider.CreateScope();

        var subscription = scope.ServiceProvider.GetRequiredService<IGrantIdSubscription>();
        var users = scope.ServiceProvider.GetRequiredService<IGrantIdUserService>();
        var configuration = scope.ServiceProvider.GetRequiredService<IGrantIdConfigurationService>();

        Assert.IsType<DisabledGrantIdSubscription>(subscription);
        Assert.IsType<DisabledGrantIdUserService>(users);
        Assert.IsType<DisabledGrantIdConfigurationService>(configuration);
        // Even a plain property read throws, not only the async calls.
        Assert.Throws<GrantIdDisabledException>(() => subscription.HasClientCredentials);
        await Assert.ThrowsAsync<GrantIdDisabledException>(() => users.GetUserAsync("subject"));
        await Assert.ThrowsAsync<GrantIdDisabledException>(() => users.ResourceOwnerPasswordSignInAsync("user", "password", new[] { "openid" }));
        await Assert.ThrowsAsync<GrantIdDisabledException>(() => configuration.GetApplicationsAsync());
    }

    /// <summary>
    /// Enabled: the user service signs in at the authorization server's token endpoint and calls the
    /// identity service with the subscription's client token; the stand-in checks both credentials.
    /// </summary>
    [Fact]
    public async Task AddGrantId_Enabled_SignsInAndMapsApiErrors()
    {
        // The server accepts app "app" with secret "secret" and knows one user whose only valid
        // password is "right".
        using var server = new GrantIdServer("app", "secret", new() { ["user"] = "right" });
        using var provider = Build(o =>
        {
            o.Enabled = true;
            o.AuthServerUri = server.Url;
            o.ResourceOwnerPasswordAppId = "app";
            o.ResourceOwnerPasswordAppSecret = "secret";
        });
        using var scope = provider.CreateScope();
        var users = scope.ServiceProvider.GetRequiredService<IGrantIdUserService>();
        Assert.IsType<GrantIdUserService>(users);

        var signedIn = await users.ResourceOwnerPasswordSignInAsync("user", "right", new[] { "openid" });
        Assert.True(signedIn.Succeeded);
        Assert.False(string.IsNullOrEmpty(signedIn.AccessToken));
        Assert.NotNull(signedIn.AccessTokenKey);

        // A wrong password comes back as a failed result, not an exception. After this single
        // failure the server already reports the account locked, with zero attempts left.
        var refused = await users.ResourceOwnerPasswordSignInAsync("user", "wrong", new[] { "openid" });
        Assert.False(refused.Succeeded);
        Assert.True(refused.IsLockedOut);
        Assert.Equal(0, refused.AttemptsLeft);

        // An error from the identity service surfaces as GrantIdApiException, carrying the
        // server's error code and its description text unchanged.
        var error = await Assert.ThrowsAsync<GrantIdApiException>(() => users.GetUserAsync("missing"));
        Assert.Equal(ErrorCode.UserNotFound, error.Code);
        Assert.Equal("User not found", error.Description);
    }

    /// <summary>
    /// A subject is given to the user holding an e-mail; for an e-mail only an invitation holds it is refused as a
    /// failed result, not thrown (the user creation removes its user on it).
    /// </summary>
    [Fact]
    public async Task SetSubjectToUserEmail_GivenToTheUserHoldingIt_RefusedAsAFailedResult()
    {
        // The server starts with no password users. It gets an invitation holding one e-mail and a
        // user holding the other, so the two calls below reach the two cases.
        using var server = new GrantIdServer("app", "secret", new());
        server.Invite("inv-1", "bia", "bia@example.com");
        server.AddUser("sub-caio", "caio", "Caio", "caio@example.com");
        // The tuple assignment sets the same four options as the previous test in one expression.
        using var provider = Build(o => (o.Enabled, o.AuthServerUri, o.ResourceOwnerPasswordAppId, o.ResourceOwnerPasswordAppSecret) = (true, server.Url, "app", "secret"));
        using var scope = provider.CreateScope();
        // The concrete GrantIdUserService is resolvable too, not only the interface.
        var users = scope.ServiceProvider.GetRequiredService<GrantIdUserService>();

        var linked = await users.SetSubjectToUserEmailAsync("caio@example.com", "sub-new");
        var refused = await users.SetSubjectToUserEmailAsync("bia@example.com", "inv-1");

        Assert.True(linked.Success);
        // The server still holds exactly one user, whose id changed from sub-caio to sub-new. The
        // call replaces that user's id rather than adding a user.
        Assert.Equal("sub-new", (string?)Assert.Single(server.Users)["id"]);
        // The e-mail held only by the invitation gives a failed result with UserNotFound instead
        // of throwing.
        Assert.False(refused.Success);
        Assert.Equal(ErrorCode.UserNotFound, refused.Error.Code);
    }
}
