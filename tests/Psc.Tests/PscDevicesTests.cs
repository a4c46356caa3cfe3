/*
 * Drives the device and certificate controllers in-process against a host whose Amplia and Grant
 * ID services are fakes that log every call into the test's own lists. Each test first seeds the
 * phone, the certificate and, when asked, the user's pairing through setUpAsync. It then creates
 * usage or SMS sessions directly from the session services and calls controllers through call.
 * Assertions read the logged fake calls and a fresh AppDbContext to check what the controllers
 * asked Amplia and Grant ID to do and what they left in the database.
 */
using Grant.Id.Client;
using Melsano.Amplia.Api.ManagedCertificates;
using Melsano.Amplia.Client;
using Melsano.Amplia.Client.CertificateManagement;
using Melsano.Psc.Api;
using Melsano.Psc.Api.Devices;
using Melsano.Psc.Api.ManagedCertificates;
using Melsano.Psc.Site.Classes;
using Melsano.Psc.Site.Controllers;
using Melsano.Psc.Site.Entities;
using Melsano.Psc.Site.Services;
using Melsano.Spa.Engine;
using Certificate = Melsano.Psc.Site.Entities.Certificate;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Psc.Tests;

/// <summary>
/// The phone's devices and the user's cloud certificates (api/devices, api/certificates) behind the
/// licence check. Amplia keeps the keys and OTP clients; Grant ID the tokens (both fakes here).
/// </summary>
public sealed class PscDevicesTests : PscHostTests
{
    /// <summary>
    /// Records every Amplia call as its method name and arguments, in order. The fake is registered
    /// per scope, but this list belongs to the test instance, so calls from all scopes build up
    /// here.
    /// </summary>
    private readonly List<(string method, object?[] args)> amplia = new();
    /// <summary>
    /// The Grant ID fake adds the second argument of each of its calls here, whatever the method.
    /// The delete test expects the device's access and refresh token keys, in that order.
    /// </summary>
    private readonly List<string> revoked = new();
    /// <summary>
    /// The Amplia fake gives this id to every OTP client it creates, so activation results and
    /// later deletions can be matched against it.
    /// </summary>
    private readonly Guid otpClient = Guid.NewGuid();
    private readonly User maria = new() { Id = Guid.NewGuid(), Name = "Maria", Subject = "sub-maria", EmailAddress = "maria@example.com" };
    /// <summary>
    /// The info test looks this certificate up by order number 0012345.
    /// </summary>
    private readonly Certificate certificate = newCertificate("0012345");

    /// <summary>
    /// The PIN change test expects this version to become 2 once a change succeeds.
    /// </summary>
    public PscDevicesTests() => certificate.PinPukVersion = 1;
    /// <summary>
    /// Only setUpAsync assigns this field. call reads phone.Id as its default device, so each test
    /// must run setUpAsync first.
    /// </summary>
    private Device phone = null!;

    protected override void ConfigureOutsideServices(IServiceCollection services)
    {
        // The fake returns a completed task, so controllers awaiting the revocation carry on at
        // once.
        services.AddSingleton(Fake<IGrantIdUserService>.Create((m, a) => { revoked.Add((string)a[1]!); return Task.CompletedTask; }));
        // Any Amplia method not listed below throws with its name, so an unexpected call fails the
        // test instead of going unnoticed.
        services.AddScoped(_ => Fake<IAmpliaCertificateManagementService>.Create((m, a) =>
        {
            amplia.Add((m.Name, a));
            return m.Name switch
            {
                nameof(IAmpliaCertificateManagementService.CreateOtpClientAsync) => Task.FromResult(new GeneratedOtpClient { Id = otpClient, SeedBase32 = "SEED", CodeSize = 6, StepSeconds = 30, DigestAlgorithm = Melsano.Amplia.Api.DigestAlgorithms.SHA1 }),
                nameof(IAmpliaCertificateManagementService.DeleteOtpClientsAsync) => Task.CompletedTask,
                nameof(IAmpliaCertificateManagementService.ChangePinPukAsync) => Task.FromResult(AmpliaAnswer.Of<ChangePinPukResult>(new ChangeManagedCertificatePinPukResponse { GeneratedPuk = "PUK-2" })),
                nameof(IAmpliaCertificateManagementService.GetAsync) => Task.FromResult(AmpliaAnswer.Of<ManagedCertificate>(new ManagedCertificateModel
                {
                    Id = (Guid)a[0]!, SmsAuthenticationNumber = "+5511987654321", IsKeyDeleted = true,
                    PinLockState = new(), PukLockState = new(), SmsLockState = new() { IsLocked = true },
                })),
                _ => throw new InvalidOperationException(m.Name),
            };
        }));
    }

    /// <summary>
    /// Stores the phone, bound to the user, and the certificate. With paired set it also stores a
    /// PairedUser linking the two. The PIN change and info tests need that row, while the
    /// activation tests leave it for ActivateCertificate to create.
    /// </summary>
    private async Task setUpAsync(bool paired)
    {
        phone = new Device { Id = Guid.NewGuid(), User = maria, Platform = "android", PlatformDeviceId = "dev-1", Name = "Phone", FriendlyName = "Phone", AccessTokenKey = "ak", RefreshTokenKey = "rk" };
        await addAsync(phone);
        await addAsync(certificate);
        if (paired)
            await addAsync(new PairedUser { Id = Guid.NewGuid(), UserId = maria.Id, CertificateId = certificate.Id, DatePaired = DateTimeOffset.UtcNow });
    }

    // The app holds a certificate usage session after the user typed the OTP and PIN (AuthenticationsController).
    private async Task<string> usageSessionAsync(Guid? device)
    {
        // Giving each session or call a scope of its own keeps scoped services, such as the
        // database context, from being shared between steps, much as separate requests would.
        using var scope = host.Services.CreateScope();
        // The session is bound to the certificate's managed id, the given device and the user's
        // subject. Passing another device id gives a session that the phone's calls must reject.
        return await scope.ServiceProvider.GetRequiredService<CertificateUsageSessionService>()
            .CreateAsync(new ManagedCertificateSession { State = "amplia" }, TimeSpan.FromMinutes(5), certificate.ManagedCertificateId, device, maria.Subject);
    }

    private async Task<TResult> call<TController, TResult>(Func<TController, Task<TResult>> action, Guid? device = null) where TController : BusinessController
    {
        using var scope = host.Services.CreateScope();
        // Without an explicit device the controller acts for the phone. Tests pass a fresh Guid to
        // act as a device the database does not hold.
        return await action(await controller<TController>(scope, maria, device ?? phone.Id));
    }

    [Fact]
    public async Task DevicePairsWithTheCertificateIsListedAndUnpairsWhenDeleted()
    {
        await setUpAsync(paired: false);
        var session = await usageSessionAsync(phone.Id);

        // Activation takes the usage session and returns the OTP client that the Amplia fake
        // generated.
        var otp = await call<CertificatesController, Melsano.Psc.Api.OtpClients.OtpClientModel>(c => c.ActivateCertificate(new CertificateActivationData { CertificateUsageSession = session }));
        Assert.Equal((otpClient, "SEED"), (otp.ClientId, otp.Seed));
        // List2 now returns the certificate because activation paired the user with it.
        Assert.Equal(certificate.Id, (await call<CertificatesController, List<Melsano.Psc.Api.Certificates.CertificateSummary>>(c => c.List2())).Single().Id);

        var renamed = await call<DevicesController, DeviceModel>(d => d.Rename(phone.Id, new DeviceUpdateData { FriendlyName = "Maria's phone" }));
        Assert.Equal("Maria's phone", renamed.FriendlyName);
        Assert.Equal(phone.Id, (await call<DevicesController, List<DeviceModel>>(d => d.List())).Single().Id);

        // A device id the database does not hold makes even a listing fail.
        await Assert.ThrowsAsync<ApiException>(() => call<DevicesController, List<DeviceModel>>(d => d.List(), Guid.NewGuid()));
        // Delete returns nothing, so the lambda returns true only to fit call's result type.
        await call<DevicesController, bool>(async d => { await d.Delete(phone.Id); return true; });

        // Amplia drops the phone's OTP client, Grant ID its tokens; the user stays paired with the certificate.
        Assert.Equal(new[] { otpClient }, (IEnumerable<Guid>)amplia.Single(c => c.method == nameof(IAmpliaCertificateManagementService.DeleteOtpClientsAsync)).args[0]!);
        Assert.Equal(new[] { "ak", "rk" }, revoked);
        using var scope = host.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
        // Both the device row and its PairedDevices rows must be gone after the delete.
        Assert.Empty(await db.Devices.ToListAsync());
        Assert.Empty(await db.PairedDevices.ToListAsync());
        Assert.Single(await db.PairedUsers.ToListAsync());
    }

    [Fact]
    public async Task PinChangeUsesTheDevicesUsageSessionOnce()
    {
        await setUpAsync(paired: true);
        var session = await usageSessionAsync(phone.Id);
        // Each request sends the current PIN 1234 as PinOrPuk and asks for the new PIN 5678.
        ChangeCertificatePinPukData data(string s) => new() { CertificateUsageSession = s, PinOrPuk = "1234", NewPin = "5678" };

        // This session is created for some other device id, so the phone presenting it gets
        // InvalidTicket. The next steps show the phone's own session still works afterwards.
        var otherDevice = await usageSessionAsync(Guid.NewGuid());
        Assert.Equal(ErrorCodes.InvalidTicket, (await Assert.ThrowsAsync<ApiException>(() => call<CertificatesController, ChangeCertificatePinPukModel>(c => c.UpdatePinPuk(data(otherDevice))))).ErrorCode);

        // The generated PUK comes straight from the fake's ChangePinPukAsync answer.
        Assert.Equal("PUK-2", (await call<CertificatesController, ChangeCertificatePinPukModel>(c => c.UpdatePinPuk(data(session)))).GeneratedPuk);
        var args = amplia.Single(c => c.method == nameof(IAmpliaCertificateManagementService.ChangePinPukAsync)).args;
        // Amplia receives the session state stored at creation, the current PIN as Pin with Puk
        // null, and the new PIN.
        Assert.Equal(("amplia", "1234", null, "5678"), (((ManagedCertificateSession)args[0]!).State, ((PinOrPuk)args[1]!).Pin, ((PinOrPuk)args[1]!).Puk, (string)args[2]!));
        // Reusing the same session fails with InvalidTicket, so a successful change uses the
        // session up.
        Assert.Equal(ErrorCodes.InvalidTicket, (await Assert.ThrowsAsync<ApiException>(() => call<CertificatesController, ChangeCertificatePinPukModel>(c => c.UpdatePinPuk(data(session))))).ErrorCode);

        using var scope = host.Services.CreateScope();
        // The stored PinPukVersion goes from 1, set in the constructor, to 2.
        Assert.Equal(2, (await scope.ServiceProvider.GetRequiredService<AppDbContext>().Certificates.SingleAsync()).PinPukVersion);
    }

    [Fact]
    public async Task ManagedCertificateInfoOfAPairedCertificateCachesTheKeyDeletion()
    {
        await setUpAsync(paired: true);

        // Looks the certificate up by order number only and leaves the second argument null.
        var info = await call<CertificatesController, ManagedCertificateInfoModel>(c => c.GetManagedCertificateInfoByOrderNumber("0012345", null!));
        Assert.Equal((certificate.Id, certificate.ManagedCertificateId, true, false, true), (info.CertificateId, info.ManagedCertificateId, info.IsSmsLocked, info.IsPinLocked, info.IsKeyDeleted));
        // The hint must not show 98765, the middle digits of the fake's SMS number.
        Assert.DoesNotContain("98765", info.PhoneHint);

        // With no identifier at all, the controller refuses before any lookup and names the
        // identifier field in its errors.
        var missing = await Assert.ThrowsAsync<ModelValidationException>(() => call<CertificatesController, ManagedCertificateInfoModel>(c => c.GetManagedCertificateInfoByOrderNumber(null!, null!)));
        Assert.Contains("identifier", missing.Errors.Keys);
        using var scope = host.Services.CreateScope();
        // The IsKeyDeleted flag from the fake's GetAsync is written back to the stored
        // certificate.
        Assert.True((await scope.ServiceProvider.GetRequiredService<AppDbContext>().Certificates.SingleAsync()).IsKeyDeleted);
    }

    [Fact]
    public async Task CertificateDeactivationWithAVerifiedSmsSessionUnpairsTheUserAndItsDevices()
    {
        await setUpAsync(paired: false);
        var usage = await usageSessionAsync(phone.Id);
        // Activation creates the PairedUser row whose id the deactivation data names.
        var pairing = await call<CertificatesController, Melsano.Psc.Api.OtpClients.OtpClientModel>(c => c.ActivateCertificate(new CertificateActivationData { CertificateUsageSession = usage }));
        Guid pairedUser;
        string sms;
        using (var scope = host.Services.CreateScope())
        {
            pairedUser = (await scope.ServiceProvider.GetRequiredService<AppDbContext>().PairedUsers.SingleAsync()).Id;
            var sessions = scope.ServiceProvider.GetRequiredService<SmsAuthenticationSessionService>();
            // The SMS session is created directly and bound to the same managed certificate,
            // device and subject.
            sms = await sessions.CreateAsync(new ManagedCertificateAuthenticationSession { State = "sms" }, certificate.ManagedCertificateId, phone.Id, maria.Subject);
        }
        CertificateDeactivationData data() => new() { SmsAuthenticationSession = sms, PairedUserId = pairedUser };

        // The code sent by SMS must be verified first.
        await Assert.ThrowsAsync<ApiException>(() => call<CertificatesController, bool>(async c => { await c.DeactivateCertificate(data()); return true; }));
        using (var scope = host.Services.CreateScope())
        {
            var sessions = scope.ServiceProvider.GetRequiredService<SmsAuthenticationSessionService>();
            // Reads the session back for the phone and subject, then records its code as verified,
            // which the controller checks before it deactivates.
            var (sessionData, ampliaSession) = await sessions.GetAsync(sms, phone.Id, maria.Subject, false);
            await sessions.UpdateWithCodeVerifiedAsync(sessionData, ampliaSession);
        }
        await call<CertificatesController, bool>(async c => { await c.DeactivateCertificate(data()); return true; });

        // Deactivation deletes the OTP client that activation created.
        Assert.Equal(new[] { pairing.ClientId }, (IEnumerable<Guid>)amplia.Single(c => c.method == nameof(IAmpliaCertificateManagementService.DeleteOtpClientsAsync)).args[0]!);
        // Afterwards the user no longer lists the certificate, and no device stays paired with it.
        Assert.Empty(await call<CertificatesController, List<Melsano.Psc.Api.Certificates.CertificateSummary>>(c => c.List2()));
        using var check = host.Services.CreateScope();
        Assert.Empty(await check.ServiceProvider.GetRequiredService<AppDbContext>().PairedDevices.ToListAsync());
    }
}
