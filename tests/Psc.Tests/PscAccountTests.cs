using Grant.Id.Client;
using Melsano.Psc.Api;
using Melsano.Psc.Site.Business;
using Melsano.Psc.Site.Classes;
using Melsano.Psc.Site.Configuration;
using Melsano.Psc.Site.Error;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;

namespace Psc.Tests;

/// <summary>
/// Account login (031 UserService) signs in at Grant ID with the user's password and turns Grant ID's
/// fail reasons into the API's error codes.
/// </summary>
public class PscAccountTests
{
    // Grant ID's client builds its results itself (private constructor).
    private static SignInResult result(Action<SignInResult> set)
    {
        // nonPublic true lets Activator call the private parameterless constructor; set then fills
        // the properties the test needs.
        var r = (SignInResult)Activator.CreateInstance(typeof(SignInResult), nonPublic: true)!;
        set(r);
        return r;
    }

    private static UserService userService(SignInResult grantIdAnswer, List<IEnumerable<string>> scopesAsked) =>
        userService(Fake<IGrantIdUserService>.Create((m, a) =>
        {
            // Any other call reaching the fake fails the test, so sign-in must make exactly this
            // call.
            Assert.Equal(nameof(IGrantIdUserService.ResourceOwnerPasswordSignInAsync), m.Name);
            // Argument index 2 of the call carries the requested scopes.
            scopesAsked.Add((IEnumerable<string>)a[2]!);
            return Task.FromResult(grantIdAnswer);
        }));

    private static UserService userService(IGrantIdUserService grantId)
    {
        // A minimal provider, just to obtain the localizer ExceptionBuilder needs for its error
        // messages.
        var sp = new ServiceCollection().AddLogging().AddLocalization().BuildServiceProvider();
        var exception = new ExceptionBuilder(sp.GetRequiredService<IStringLocalizer<ErrorModelResource>>());
        // The nulls are dependencies that sign-in leaves alone; the OIDC ApiName is added to the
        // requested scopes.
        return new UserService(NullLogger<UserService>.Instance, exception, null!, null!, null!, null!, grantId,
            Options.Create(new AppGeneralConfig()), Options.Create(new OidcConfig { ApiName = "psc-api" }));
    }

    [Fact]
    public async Task LoginReturnsTheGrantIdTokensForTheSiteApi()
    {
        var scopes = new List<IEnumerable<string>>();
        var res = await userService(result(r => { r.Succeeded = true; r.AccessTokenKey = "ak"; }), scopes).SignInAsync("maria@example.com", "secret");
        Assert.Equal("ak", res.AccessTokenKey);
        // The scopes are openid and profile plus the configured ApiName, psc-api.
        Assert.Equal(new[] { "openid", "profile", "psc-api" }, scopes.Single());
    }

    [Theory]
    [InlineData(SignInFailReasons.INVALID_EMAIL_OR_PASSWORD, ErrorCodes.USER_INCORRECT_PASSWORD)]
    [InlineData(SignInFailReasons.ACCOUNT_LOCKED_OUT, ErrorCodes.ACCOUNT_LOCKED)]
    [InlineData(SignInFailReasons.EMAIL_NOT_CONFIRMED, ErrorCodes.USER_NOT_CONFIRMED)]
    public async Task FailedLoginBecomesTheApiError(SignInFailReasons reason, ErrorCodes expected)
    {
        // Only FailReason is set, so Succeeded keeps its default of false.
        var service = userService(result(r => r.FailReason = reason), new());
        var ex = await Assert.ThrowsAsync<ApiException>(() => service.SignInAsync("maria@example.com", "wrong"));
        Assert.Equal(expected, ex.ErrorCode);
    }

    /// <summary>
    /// Grant ID names its reasons AccountLocked and InvalidUsernameOrPassword (through the 040 client, as served).
    /// </summary>
    [Fact]
    public async Task GrantIdsRefusalsBecomeTheApiErrors()
    {
        using var server = new StandIns.GrantIdServer("psc", "secret", new() { ["maria@example.com"] = "right" });
        var service = userService(new GrantIdUserService(new GrantIdSubscription(new GrantIdOptions
        {
            AuthServerUri = server.Url, ResourceOwnerPasswordAppId = "psc", ResourceOwnerPasswordAppSecret = "secret"
        })));
        // A wrong password on the known account comes back as a locked account, and an unknown
        // account as a wrong password.
        var locked = await Assert.ThrowsAsync<ApiException>(() => service.SignInAsync("maria@example.com", "wrong"));
        var unknown = await Assert.ThrowsAsync<ApiException>(() => service.SignInAsync("nobody@example.com", "right"));
        Assert.Equal((ErrorCodes.ACCOUNT_LOCKED, ErrorCodes.USER_INCORRECT_PASSWORD), (locked.ErrorCode, unknown.ErrorCode));
    }

    [Fact]
    public async Task AccountDeletionChecksThePasswordWithoutThrowing()
    {
        // Deletion signs in with throwOnFailure off and answers the failure instead.
        var service = userService(result(r => r.FailReason = SignInFailReasons.UserCanceled), new());
        // With throwOnFailure false, the result comes back with its FailReason instead of an
        // ApiException.
        var res = await service.SignInAsync("maria@example.com", "wrong", throwOnFailure: false);
        Assert.Equal(Melsano.Psc.Api.Users.UserDeletionFailures.UserCanceled, Melsano.Psc.Site.Utils.ToUserDeletionFailures(res.FailReason));
        // A reason with no deletion counterpart, such as AccountLocked, maps to Unknown.
        Assert.Equal(Melsano.Psc.Api.Users.UserDeletionFailures.Unknown, Melsano.Psc.Site.Utils.ToUserDeletionFailures(SignInFailReasons.AccountLocked));
    }
}
