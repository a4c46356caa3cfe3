/*
 * Tests AuthenticationService's OTP sign-in against a fake that asserts it is called as SignInOtp
 * for the shared certificate and then returns a prepared AuthenticationResult. Results are built
 * by copying an anonymous object's properties onto an uninitialized instance, because their
 * setters aren't public. Only the dependencies the OTP path uses are real; the others are passed
 * as null. The CPF lifetime limit is set to two hours.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using Melsano.Amplia.Api.ManagedCertificates;
using Melsano.Amplia.Client;
using Melsano.Amplia.Client.CertificateManagement;
using Melsano.Psc.Api;
using Melsano.Psc.Site.Business;
using Melsano.Psc.Site.Classes;
using Melsano.Psc.Site.Configuration;
using Melsano.Psc.Site.Entities;
using Melsano.Psc.Site.Error;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using Certificate = Melsano.Psc.Site.Entities.Certificate;

namespace Psc.Tests;

/// <summary>
/// Using a cloud key (031 AuthenticationService): the user's OTP and PIN open an Amplia session whose
/// lifetime the site caps per identifier type; Amplia's refusals become the API's PIN errors.
/// </summary>
public class PscKeyAuthenticationTests
{
    // Amplia's client fills its results itself (private setters).
    private static T result<T>(object values)
    {
        // GetUninitializedObject runs no constructor, so only the copied properties have values.
        // Every anonymous property must exist on T, or GetProperty returns null and the call
        // throws.
        var r = (T)RuntimeHelpers.GetUninitializedObject(typeof(T));
        foreach (var p in values.GetType().GetProperties())
            typeof(T).GetProperty(p.Name)!.SetValue(r, p.GetValue(values));
        return r;
    }

    /// <summary>
    /// Shared by all tests; the fake asserts that every sign-in is made for this certificate's
    /// ManagedCertificateId.
    /// </summary>
    private static readonly Certificate certificate = new() { ManagedCertificateId = Guid.NewGuid(), SubjectIdentifier = "12345678909" };

    private static AuthenticationService service(AuthenticationResult answer, List<TimeSpan?> lifetimesAsked)
    {
        var amplia = Fake<IAmpliaCertificateManagementService>.Create((m, a) =>
        {
            Assert.Equal(nameof(IAmpliaCertificateManagementService.SignInOtp), m.Name);
            Assert.Equal(certificate.ManagedCertificateId, a[0]);
            // The fifth argument is recorded as the lifetime the service asked Amplia for, so a
            // test can check that the cap was applied before the call.
            lifetimesAsked.Add((TimeSpan?)a[4]);
            return Task.FromResult(answer);
        });
        var sp = new ServiceCollection().AddLogging().AddLocalization().BuildServiceProvider();
        var exception = new ExceptionBuilder(sp.GetRequiredService<IStringLocalizer<ErrorModelResource>>());
        // The null arguments are dependencies this OTP path is expected not to touch; the two-hour
        // CPF limit is the cap the first test expects.
        return new AuthenticationService(null!, null!, exception, null!, amplia, Options.Create(new MobileAppConfig()),
            Options.Create(new LifetimesConfig()), Options.Create(new AccessTokenLifetimeLimits { Cpf = TimeSpan.FromHours(2) }));
    }

    [Fact]
    public async Task SessionLifetimeIsCappedForTheCertificatesIdentifierType()
    {
        var asked = new List<TimeSpan?>();
        var session = new ManagedCertificateSession();
        var answer = result<AuthenticationResult>(new { Success = true, Session = session, SessionLifetime = (TimeSpan?)TimeSpan.FromHours(2) });
        // Eight hours are requested, but the two-hour limit is expected to win, both in the
        // request to Amplia and in the returned lifetime.
        var (ampliaSession, expires) = await service(answer, asked).AuthenticateWithOtpAsync(certificate, Guid.NewGuid(), "123456", "1234", isPuk: false, TimeSpan.FromHours(8));
        Assert.Same(session, ampliaSession);
        Assert.Equal(TimeSpan.FromHours(2), expires);
        Assert.Equal(TimeSpan.FromHours(2), asked.Single());
    }

    [Fact]
    public async Task WrongPinTellsTheAttemptsLeftAndThenTheLock()
    {
        var wrong = result<AuthenticationResult>(new { Success = false, Failure = (ManagedCertificateAuthenticationFailures?)ManagedCertificateAuthenticationFailures.WrongValue,
            LockState = result<AuthenticationLockState>(new { IsLocked = false, AttemptsRemaining = 2 }) });
        // A wrong value with attempts remaining maps to the PIN-mismatch error code.
        var ex = await Assert.ThrowsAsync<ApiException>(() => service(wrong, new()).AuthenticateWithOtpAsync(certificate, Guid.NewGuid(), "123456", "0000", isPuk: false));
        Assert.Equal(ErrorCodes.Pin_informado_não_confere, ex.ErrorCode);

        var locked = result<AuthenticationResult>(new { Success = false, Failure = (ManagedCertificateAuthenticationFailures?)ManagedCertificateAuthenticationFailures.Locked,
            LockState = result<AuthenticationLockState>(new { IsLocked = true, UnlocksOn = (DateTimeOffset?)DateTimeOffset.UtcNow.AddMinutes(5) }) });
        // A locked state with an unlock time maps instead to the lock error that tells the user to
        // try again later.
        ex = await Assert.ThrowsAsync<ApiException>(() => service(locked, new()).AuthenticateWithOtpAsync(certificate, Guid.NewGuid(), "123456", "0000", isPuk: false));
        Assert.Equal(ErrorCodes.Pin_número_máximo_de_tentativas_errada_ferramenta_bloqueada_tente_novamente_em_x, ex.ErrorCode);
    }
}
