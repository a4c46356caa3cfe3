using Grant.Id.Api;
using Grant.Id.Client;
using Grant.Id.Client.AspNetCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;

namespace Clients.Tests;

public class GrantIdTests
{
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
        using var provider = Build(o => o.Enabled = false);
        using var scope = provider.CreateScope();

        var subscription = scope.ServiceProvider.GetRequiredService<IGrantIdSubscription>();
        var users = scope.ServiceProvider.GetRequiredService<IGrantIdUserService>();
        var configuration = scope.ServiceProvider.GetRequiredService<IGrantIdConfigurationService>();

        Assert.IsType<DisabledGrantIdSubscription>(subscription);
        Assert.IsType<DisabledGrantIdUserService>(users);
        Assert.IsType<DisabledGrantIdConfigurationService>(configuration);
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
        var accessToken = new string('a', 64);
        using var server = new LocalHttp((request, body) =>
        {
            var form = body.Split('&', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=')).ToDictionary(p => p[0], p => Uri.UnescapeDataString(p[1]));
            switch (request.Url!.AbsolutePath)
            {
                case "/connect/token" when form["client_id"] != "app" || form["client_secret"] != "secret":
                    return (401, "{\"error\":\"invalid_client\"}");
                case "/connect/token" when form["grant_type"] == "client_credentials":
                    return (200, "{\"access_token\":\"client-token\",\"token_type\":\"Bearer\",\"expires_in\":3600}");
                case "/connect/token" when form["grant_type"] == "password" && form["password"] == "right":
                    return (200, new JObject { ["access_token"] = accessToken, ["refresh_token"] = accessToken, ["token_type"] = "Bearer", ["expires_in"] = 300 }.ToString());
                case "/connect/token":
                    return (400, "{\"error\":\"invalid_grant\",\"error_description\":\"AccountLocked\",\"attempts_left\":0}");
                case var path when path.StartsWith("/api/users/") && request.Headers["Authorization"] == "Bearer client-token":
                    return (404, "{\"code\":\"UserNotFound\",\"description\":\"User not found\"}");
                default:
                    return (401, "");
            }
        });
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
        Assert.Equal(accessToken, signedIn.AccessToken);
        // Equal token strings still give different cookie keys.
        Assert.NotNull(signedIn.AccessTokenKey);
        Assert.NotEqual(signedIn.AccessTokenKey, signedIn.RefreshTokenKey);

        var refused = await users.ResourceOwnerPasswordSignInAsync("user", "wrong", new[] { "openid" });
        Assert.False(refused.Succeeded);
        Assert.True(refused.IsLockedOut);
        Assert.Equal(0, refused.AttemptsLeft);

        var error = await Assert.ThrowsAsync<GrantIdApiException>(() => users.GetUserAsync("missing"));
        Assert.Equal(ErrorCode.UserNotFound, error.Code);
        Assert.Equal("User not found", error.Description);
    }
}
