/*
 * Drives the site's AccountsController and UsersController in a real host, with the account back
 * end replaced by a fake IGrantIdUserService. The fake records every call in grantId by method
 * name and arguments. Its canned answers decide outcomes: code and password checks pass only for
 * the fixed values. Each test asserts both what a controller returned and what it sent to the back
 * end. Local users, devices and sessions live in the host's database and blob storage. Each
 * controller call runs in its own scope, like a separate request.
 */
using Grant.Id.Api.Applications;
using Grant.Id.Api.Models;
using Grant.Id.Api.Users;
using Grant.Id.Client;
using Melsano.Psc.Api;
using Melsano.Psc.Api.CodeVerification;
using Melsano.Psc.Api.Devices;
using Melsano.Psc.Api.Users;
using Melsano.Psc.Site.Classes;
using Melsano.Psc.Site.Controllers;
using Melsano.Psc.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Psc.Tests;

/// <summary>
/// User accounts (api/users) behind the licence check: Grant ID keeps the accounts (a fake here),
/// the site keeps the local user, its devices and the recovery session.
/// </summary>
public sealed class PscUsersTests : PscHostTests
{
    /// <summary>
    /// Shared call log, filled by the fake in call order; tests filter it by method name and cast
    /// arguments by position, so a change in a fake method's parameter order breaks those casts.
    /// </summary>
    private readonly List<(string method, object?[] args)> grantId = new();

    // Grant ID: "123456" is the e-mail code it sent, "secret" the current password.
    protected override void ConfigureOutsideServices(IServiceCollection services) => services
        .Configure<Melsano.Psc.Site.Configuration.AppGeneralConfig>(c => c.AccountDeletionMode = Melsano.Psc.Site.Configuration.AccountDeletionModes.Total)
        .AddSingleton(Fake<IGrantIdUserService>.Create((m, a) =>
        {
            // Recording happens before the dispatch, so even a call that ends in the
            // InvalidOperationException below is logged.
            grantId.Add((m.Name, a));
            // Unhandled method names throw, so a back-end call the tests do not expect fails
            // loudly instead of returning a default. The second argument is the password for
            // sign-in and reset and the request for the e-mail check; a wrong code answers with 2
            // attempts left.
            return m.Name switch
            {
                nameof(IGrantIdUserService.CreateUserAsync) => Task.FromResult(new ApplicationCreateUserResponse { Id = "sub-maria" }),
                nameof(IGrantIdUserService.ResourceOwnerPasswordSignInAsync) => Task.FromResult(signIn((string)a[1]! == "secret")),
                nameof(IGrantIdUserService.RevokeTokenAsync) or nameof(IGrantIdUserService.DeleteUserAsync) => Task.CompletedTask,
                nameof(IGrantIdUserService.GetUserAsync) => Task.FromResult(new UserInfoModel { Id = (string)a[0]!, Email = "maria@example.com" }),
                nameof(IGrantIdUserService.SendEmailFactorRequestAsync) => Task.FromResult(new UserEmailFactorResponse { EmailSent = true }),
                nameof(IGrantIdUserService.CheckEmailFactorAsync) => Task.FromResult(((UserEmailFactorVerificationRequest)a[1]!).Code == "123456"
                    ? new UserEmailFactorVerificationResponse { IsVerified = true }
                    : new UserEmailFactorVerificationResponse { Lockout = new UserLockoutStatusResponse { AttemptsLeft = 2 } }),
                nameof(IGrantIdUserService.SetPasswordAsync) => Task.FromResult(new PasswordUpdateResult { Succeeded = true }),
                nameof(IGrantIdUserService.ResetPasswordAsync) => Task.FromResult((string)a[1]! == "secret"
                    ? new PasswordUpdateResult { Succeeded = true }
                    : new PasswordUpdateResult { FailReason = PasswordUpdateFailReasons.INVALID_CURRENT_PASSWORD }),
                _ => throw new InvalidOperationException(m.Name),
            };
        }));

    /// <summary>
    /// SignInResult has no public constructor, so it is created through reflection and its
    /// properties set afterwards; a failed result carries UserCanceled, which the deletion test
    /// expects back as its failure.
    /// </summary>
    private static SignInResult signIn(bool succeeded)
    {
        var r = (SignInResult)Activator.CreateInstance(typeof(SignInResult), nonPublic: true)!;
        (r.Succeeded, r.AccessTokenKey, r.RefreshTokenKey, r.FailReason) = (succeeded, "ak", "rk", succeeded ? null : SignInFailReasons.UserCanceled);
        return r;
    }

    /// <summary>
    /// Inserts the local user matching the fake's subject, so calls made as Maria reach the fake
    /// with "sub-maria".
    /// </summary>
    private Task<User> maria() => addAsync(new User { Id = Guid.NewGuid(), Name = "Maria", Subject = "sub-maria", EmailAddress = "maria@example.com" });

    [Fact]
    public async Task AdminListsTheAccountsTheSearchMatchesAndReadsOneByItsId()
    {
        var m = await maria();
        await addAsync(new User { Id = Guid.NewGuid(), Name = "Joao", Subject = "sub-joao", EmailAddress = "joao@example.com" });
        using var scope = host.Services.CreateScope();
        var accounts = controller<AccountsController>(scope);

        // Q = "Mar" matches Maria but not Joao, so one item and a total count of 1 are expected.
        var found = await accounts.ListAccounts(new Melsano.Spa.Api.PaginatedSearchParams { Q = "Mar" });

        Assert.Equal((1, m.Id), (found.TotalCount, Assert.Single(found.Items).Id));
        var one = await accounts.Get(m.Id);
        // A freshly added user has no paired certificates.
        Assert.Equal(("maria@example.com", 0), (one.EmailAddress, one.PairedCertificates.Count));
        // An unknown id is reported as AccountNotFound rather than as an empty result.
        Assert.Equal(ErrorCodes.AccountNotFound, (await Assert.ThrowsAsync<ApiException>(() => accounts.Get(Guid.NewGuid()))).ErrorCode);
    }

    [Fact]
    public async Task RegistrationCreatesTheGrantIdAccountTheLocalUserAndItsDevice()
    {
        using (var scope = host.Services.CreateScope())
        {
            // Registration goes through the fake's CreateUserAsync, which returns "sub-maria",
            // then signs in with the password; "secret" makes that sign-in succeed, and its token
            // keys "ak" and "rk" end up on the new device.
            var model = await controller<UsersController>(scope).Registration(new UserRegistrationData
            {
                Email = "maria@example.com", Password = "secret",
                Device = new DeviceData { Name = "Phone", Platform = "android", PlatformVersion = "14", PlatformDeviceId = "dev-1" },
            });
            Assert.Equal(("sub-maria", false), (model.Subject, model.IsEmailConfirmed));
            Assert.NotNull(model.DeviceId);
        }
        // Without an issue session for the same address the e-mail is not taken as confirmed.
        Assert.False(((ApplicationCreateUserRequest)grantId.First().args[0]!).IsEmailConfirmed);
        using (var scope = host.Services.CreateScope())
        {
            // A new scope reads what registration committed, not entities still cached in the
            // first scope.
            var user = await scope.ServiceProvider.GetRequiredService<AppDbContext>().Users.Include(u => u.Devices).SingleAsync();
            Assert.Equal(("sub-maria", "maria@example.com"), (user.Subject, user.EmailAddress));
            Assert.Equal(("ak", "rk"), (user.Devices.Single().AccessTokenKey, user.Devices.Single().RefreshTokenKey));
        }
    }

    [Fact]
    public async Task AnIssueSessionForTheSameAddressStandsForTheEmailConfirmation()
    {
        string session;
        // The issue session's address differs in case from the registration e-mail, so the match
        // is expected to ignore case.
        using (var scope = host.Services.CreateScope())
            session = await scope.ServiceProvider.GetRequiredService<Melsano.Psc.Site.Services.CertificateIssueSessionService>()
                .CreateAsync(new Melsano.Amplia.Client.ManagedCertificateIssueSession { State = "started" }, "0012345", "Maria@Example.com");
        using (var scope = host.Services.CreateScope())
            await controller<UsersController>(scope).Registration(new UserRegistrationData { Email = "maria@example.com", Password = "secret", CertificateIssueSession = session });
        // The first recorded call is CreateUserAsync; this time its request marks the e-mail as
        // confirmed.
        Assert.True(((ApplicationCreateUserRequest)grantId.First().args[0]!).IsEmailConfirmed);
    }

    [Fact]
    public async Task SignedInUserConfirmsTheEmailAndChangesThePassword()
    {
        var user = await maria();
        // Each call gets a fresh scope and a controller acting as Maria, like a separate signed-in
        // request.
        async Task<T> call<T>(Func<UsersController, Task<T>> action)
        {
            using var scope = host.Services.CreateScope();
            return await action(await controller<UsersController>(scope, user));
        }

        Assert.True((await call(u => u.SendEmailConfirmation())).CodeSent);
        // CheckEmailConfirmation turns a wrong code into WRONG_2FA_CODE, while
        // CheckEmailConfirmation2 below returns the unverified result with the fake's 2 remaining
        // attempts.
        var wrong = await Assert.ThrowsAsync<ApiException>(() => call(u => u.CheckEmailConfirmation(new EmailCodeVerificationData { Code = "000000" })));
        Assert.Equal(ErrorCodes.WRONG_2FA_CODE, wrong.ErrorCode);
        var unverified = await call(u => u.CheckEmailConfirmation2(new EmailCodeVerificationData { Code = "000000" }));
        Assert.Equal((false, 2), (unverified.IsVerified, unverified.AttemptsLeft));
        Assert.True((await call(u => u.CheckEmailConfirmation(new EmailCodeVerificationData { Code = "123456" }))).IsVerified);
        // Every e-mail factor call must target the signed-in user's subject.
        Assert.All(grantId.Where(g => g.method.Contains("EmailFactor")), g => Assert.Equal("sub-maria", g.args[0]));

        // The fake's ResetPasswordAsync fails with INVALID_CURRENT_PASSWORD unless the current
        // password is "secret"; the controller reports that as USER_INCORRECT_PASSWORD.
        var incorrect = await Assert.ThrowsAsync<ApiException>(() => call(u => u.PasswordReset(new UserPasswordResetData { CurrentPassword = "guess", NewPassword = "n3w" })));
        Assert.Equal(ErrorCodes.USER_INCORRECT_PASSWORD, incorrect.ErrorCode);
        Assert.True((await call(u => u.PasswordReset(new UserPasswordResetData { CurrentPassword = "secret", NewPassword = "n3w" }))).Succeeded);
    }

    [Fact]
    public async Task RecoveryCodeOpensAOneTimeSessionToSetANewPassword()
    {
        // Calls run without a signed-in user, each in a fresh scope, as recovery does for someone
        // who cannot sign in.
        async Task<T> call<T>(Func<UsersController, Task<T>> action)
        {
            using var scope = host.Services.CreateScope();
            return await action(controller<UsersController>(scope));
        }
        AccountRecoveryCodeVerificationData code(string c) => new() { Subject = "sub-maria", Code = c };

        Assert.True((await call(u => u.SendRecoveryEmail(new AccountRecoveryCodeVerificationRequestData { Subject = "sub-maria" }))).CodeSent);
        // A wrong code gives a result with no session rather than an error.
        Assert.Null((await call(u => u.CheckRecoveryEmail2(code("000000")))).AccountRecoverySession);
        var session = (await call(u => u.CheckRecoveryEmail(code("123456")))).AccountRecoverySession;

        // The recovery session alone authorises SetPasswordAsync, without the current password.
        Assert.True((await call(u => u.Recovery(new UserRecoveryData { AccountRecoverySession = session, NewPassword = "n3w" }))).Succeeded);
        Assert.Equal(("sub-maria", "n3w"), grantId.Where(g => g.method == nameof(IGrantIdUserService.SetPasswordAsync)).Select(g => ((string)g.args[0]!, (string)g.args[1]!)).Single());
        // Using the same session a second time gives InvalidTicket, so a successful recovery
        // consumes it.
        var reused = await Assert.ThrowsAsync<ApiException>(() => call(u => u.Recovery(new UserRecoveryData { AccountRecoverySession = session, NewPassword = "again" })));
        Assert.Equal(ErrorCodes.InvalidTicket, reused.ErrorCode);
    }

    [Fact]
    public async Task DeletionWithThePasswordRemovesTheUserItsDevicesAndTheGrantIdAccount()
    {
        var user = await maria();
        // The device's access token key "ak1" is what deletion is expected to revoke.
        await addAsync(new Device { Id = Guid.NewGuid(), UserId = user.Id, Platform = "android", PlatformDeviceId = "dev-1", Name = "Phone", FriendlyName = "Phone", AccessTokenKey = "ak1" });
        async Task<UserDeletionResponse> delete(string password)
        {
            using var scope = host.Services.CreateScope();
            return await (await controller<UsersController>(scope, user)).UserDeletion(new UserDeletionData { Password = password });
        }

        // Any password but "secret" fails the fake's sign-in with UserCanceled, which comes back
        // as the deletion failure instead of an exception; the log check below shows nothing was
        // revoked or deleted then.
        Assert.Equal(UserDeletionFailures.UserCanceled, (await delete("wrong")).Failure);
        Assert.Null((await delete("secret")).Failure);
        // Order matters: the device token is revoked before the account is deleted; each call's
        // last argument is taken as its token or subject.
        Assert.Equal(new[] { "RevokeTokenAsync:ak1", "DeleteUserAsync:sub-maria" },
            grantId.Where(g => g.method is "RevokeTokenAsync" or "DeleteUserAsync").Select(g => $"{g.method}:{g.args[^1]}"));
        using var scope = host.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
        // With AccountDeletionModes.Total configured above, the local user and its devices are
        // gone from the database.
        Assert.Empty(await db.Users.ToListAsync());
        Assert.Empty(await db.Devices.ToListAsync());
    }
}
