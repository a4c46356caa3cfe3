/*
 * Exercises CertificateManagementService on a managed certificate built by seedAsync. That
 * certificate's RSA key sits in a Database partition with PIN "1234" and PUK "87654321", and the
 * partition carries an SMS number and lock. Each service call runs in a fresh scope through
 * withServiceAsync, so no tracked entities carry over between calls. Sign-in goes through two
 * calls in order: submit the SMS code, then complete with a PIN or PUK. The resulting operation
 * session is passed as an object to signing, OTP client creation and PIN change, instead of going
 * through the X-Session-State header.
 */
using System.Security.Cryptography;
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.ManagedCertificates;
using Melsano.Amplia.Site;
using Melsano.Amplia.Site.Controllers;
using Melsano.Amplia.Site.Entities;
using Melsano.Amplia.Site.KeyStores;
using Melsano.Amplia.Site.Services;
using Melsano.Pki;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using OtpNet;

namespace Amplia.Tests;

/// <summary>
/// Managed certificates, the back end PSC uses: a certificate whose key sits in a PIN-protected
/// partition of the Database key store (its issue ends at the licence, when the key signs its CSR),
/// signed in with SMS or OTP, used to sign hashes, and its PIN/PUK changed. The sessions the
/// controller writes into X-Session-State are taken here from CertificateManagementService itself.
/// </summary>
public sealed class ManagedCertificateTests : AmpliaHostTests
{
    /// <summary>
    /// The SMS CodeSize of 6 matches the code "123456" used below. PUK MinLength=8 matches the
    /// eight-character PUK given at creation.
    /// </summary>
    protected override string[] Settings =>
    [
        "--CertificateManagement:KeyStore=Database", "--CertificateManagement:PukPolicy:MinLength=8",
        "--CertificateManagement:SmsAuth:MaxFailedAttempts=3", "--CertificateManagement:SmsAuth:CodeSize=6", "--CertificateManagement:SmsAuth:InitialLockPeriodMinutes=15",
        "--CertificateManagement:OtpAuth:MaxFailedAttempts=3", "--CertificateManagement:PinAuth:MaxFailedAttempts=3", "--CertificateManagement:PukAuth:MaxFailedAttempts=5",
    ];

    private async Task<ManagedCertificate> seedAsync()
    {
        using var scope = host.Services.CreateScope();
        var repository = scope.ServiceProvider.GetRequiredService<EntitiesRepository>();
        var partition = await scope.ServiceProvider.GetRequiredService<KeyService>().CreateKeyStorePartitionAsync("Database", subscription.Id, "1234", "87654321");
        // As the managed certificate's key generation sets them (GenerateKeyAsync).
        (partition.SmsAuthNumber, partition.SmsLock) = ("+5561999990000", new AuthenticationLock());
        var store = scope.ServiceProvider.GetRequiredService<IKeyStoreProvider>().GetKeyStore("Database");
        var key = new SigningKey { Id = Guid.NewGuid(), SubscriptionId = subscription.Id, Name = "managed", Partition = partition, Type = KeyTypes.RSA, Size = 2048, IsPinProtected = true };
        // bypassOtp lets the PIN connection go through without an OTP, and isLastAttempt is false.
        using (var csp = await store.ConnectPartitionPinAsync(partition, "1234", bypassOtp: true, isLastAttempt: false))
            key.SetKeyStoreParameters(await csp.CreateRSAKeyAsync(key.Id.ToString(), 2048));
        var cert = new ManagedCertificate { Id = Guid.NewGuid(), Key = key, DateCreated = DateTimeOffset.Now, DateExpires = DateTimeOffset.Now.AddYears(1), OrderNumber = "1", SubjectDisplayName = "ANA" };
        repository.AddEntity(key);
        repository.AddEntity(cert);
        await repository.SaveChangesAsync();
        return cert;
    }

    private async Task<T> withServiceAsync<T>(Func<CertificateManagementService, Task<T>> action)
    {
        using var scope = host.Services.CreateScope();
        controller<ManagedCertificatesController>(scope);
        // The controller is created in the scope first, and the service is then resolved from that
        // same scope.
        return await action(scope.ServiceProvider.GetRequiredService<CertificateManagementService>());
    }

    private async Task<ManagedCertificateOperationSession> smsSignInAsync(Guid certId, string pin = "1234", string puk = null)
    {
        // As StartSmsAuthentication makes it (the code is sent by SMS, which has no sender here).
        var sms = new ManagedCertificateAuthenticationSession { ManagedCertificateId = certId, Code = "123456", ExpiresOn = DateTimeOffset.Now.AddMinutes(5) };
        // Submitting the matching code confirms the session. Completing it with a PIN or PUK is
        // refused until this step has happened.
        Assert.True((await withServiceAsync(s => s.SubmitAuthenticationCodeAsync(sms, "123456"))).Success);
        var (response, session) = await withServiceAsync(s => s.CompleteSmsAuthenticationAsync(sms, new CompleteSmsAuthenticationRequest { Pin = pin, Puk = puk }));
        // The failure text is put into the assertion message so it shows when the sign-in fails.
        Assert.True(response.Success, response.Failure?.ToString());
        return session!;
    }

    [Fact]
    public async Task KeyGenerationOfAnIssueStartedWithTheOrdersSecretRunsUpToTheLicence()
    {
        using var scope = host.Services.CreateScope();
        var order = await orderAsync(scope);
        // GetSecret returns the secret as the string value of a JsonResult.
        var secret = (string)((JsonResult)await controller<OrdersController>(scope).GetSecret(order.Id)).Value!;
        var start = controller<ManagedCertificatesController>(scope);
        Assert.True((await start.PrepareIssue(new StartIssueManagedCertificateRequest { IssueSecret = secret })).Success);
        var generation = controller<ManagedCertificatesController>(scope);
        // PrepareIssue writes its session into the response's X-Session-State header. Copying that
        // header into the next controller's request carries the issue over to the key generation
        // step.
        generation.Request.Headers["X-Session-State"] = start.Response.Headers["X-Session-State"].First();

        // The key pair is made in a PIN-protected partition; the licence stops its CSR.
        await Assert.ThrowsAsync<LicenseException>(() => generation.GenerateKey2(new GenerateManagedCertificateKeyRequest { Pin = "1234" }));
    }

    [Fact]
    public async Task SmsSignInGivesASessionThatSignsHashesWithTheCertificatesKey()
    {
        var cert = await seedAsync();
        var session = await smsSignInAsync(cert.Id);
        // A SHA-256 hash of 32 bytes.
        var hash = SHA256.HashData("document"u8);

        // Returns one signature for each hash given, which is why Single is used below.
        var signed = await withServiceAsync(s => s.SignHashesAsync(session, [new DigestAlgorithmAndValue(DigestAlgorithm.SHA256, hash)]));

        using var scope = host.Services.CreateScope();
        using var csp = await scope.ServiceProvider.GetRequiredService<IKeyStoreProvider>().GetKeyStore("Database").ConnectPartitionPinAsync(cert.Key.Partition, "1234", true, false);
        // The signature is checked against the certificate's public key, read through a separate
        // PIN connection to the same partition.
        Assert.True((await csp.GetPublicKeyAsync(cert.Key.GetKeyStoreParameters()))!.VerifyHash(DigestAlgorithm.SHA256, hash, Assert.Single(signed)));
    }

    [Fact]
    public async Task OtpClientMadeInASessionSignsInOnceWithEachCode()
    {
        var cert = await seedAsync();
        var otp = await withServiceAsync(async s => await s.CreateOtpClientAsync(await smsSignInAsync(cert.Id)));
        // Builds the TOTP from the client's seed, step, code size and digest. SHA-256 and SHA-512
        // map directly, and anything else falls back to SHA-1. The code is computed at the
        // server's CurrentDate rather than the local clock.
        var code = new Totp(otp.Seed, otp.StepSeconds, otp.DigestAlgorithm switch { DigestAlgorithms.SHA256 => OtpHashMode.Sha256, DigestAlgorithms.SHA512 => OtpHashMode.Sha512, _ => OtpHashMode.Sha1 }, otp.CodeSize).ComputeTotp(otp.CurrentDate.UtcDateTime);
        var request = new OtpAuthenticationRequest { OtpClientId = otp.Id, OtpValue = code, Pin = "1234" };

        var first = await withServiceAsync(async s => await s.SignInWithOtpAsync(await s.GetCertificateAsync(cert.Id), request));
        // Sends exactly the same request again, with the same code.
        var replay = await withServiceAsync(async s => await s.SignInWithOtpAsync(await s.GetCertificateAsync(cert.Id), request));

        Assert.True(first.resp.Success);
        // Item2 is the operation session that a successful sign-in returns.
        Assert.NotNull(first.Item2);
        // The second use of the same code is refused as OtpReplay.
        Assert.Equal(ManagedCertificateAuthenticationFailures.OtpReplay, replay.resp.Failure);
    }

    [Fact]
    public async Task PinChangeWithAGeneratedPukLeavesTheOldPinWrongAndTheNewPukWorking()
    {
        var cert = await seedAsync();
        var session = await smsSignInAsync(cert.Id);

        // Changes the PIN from "1234" to "5678". The new PUK is null, and the method returns the
        // PUK it generated.
        var puk = await withServiceAsync(s => s.ChangePinPukAsync(session, new PinOrPuk("1234", null), "5678", null));

        // CodeConfirmed is set, so this session skips the SMS code step and goes straight to
        // completing with a PIN.
        var sms = new ManagedCertificateAuthenticationSession { ManagedCertificateId = cert.Id, Code = "1", CodeConfirmed = true, ExpiresOn = DateTimeOffset.Now.AddMinutes(5) };
        var (old, none) = await withServiceAsync(s => s.CompleteSmsAuthenticationAsync(sms, new CompleteSmsAuthenticationRequest { Pin = "1234" }));
        // The old PIN is refused with WrongPinOrPuk, and no session is returned.
        Assert.Equal((ManagedCertificateAuthenticationFailures.WrongPinOrPuk, (ManagedCertificateOperationSession)null), (old.Failure!.Value, none));
        Assert.NotNull(await smsSignInAsync(cert.Id, "5678"));
        // Signs in with the generated PUK alone, with no PIN.
        Assert.NotNull(await smsSignInAsync(cert.Id, pin: null, puk: puk));
    }

    [Fact]
    // A partition made with a PIN alone, as api/keys/protected makes it, has no PUK lock.
    public async Task PartitionWithoutAPukConnectsWithItsPinAndCountsAWrongOne()
    {
        using var scope = host.Services.CreateScope();
        var keys = scope.ServiceProvider.GetRequiredService<KeyService>();
        // No PUK is given, so the partition has no PUK lock.
        var created = await keys.CreateKeyStorePartitionAsync("Database", subscription.Id, "1234");
        await scope.ServiceProvider.GetRequiredService<EntitiesRepository>().SaveChangesAsync();
        // Reloads the partition through a separate context so the test sees what was saved.
        var partition = await dbAsync(db => db.Set<KeyStorePartition>().SingleAsync(p => p.Id == created.Id));

        using var csp = await keys.ConnectKeyStorePartitionPinAsync(partition, new PinOrPuk("1234", null));
        // A wrong PIN is refused by throwing KeyStorePartitionAuthenticationException.
        var wrong = await Assert.ThrowsAsync<KeyStorePartitionAuthenticationException>(() => keys.ConnectKeyStorePartitionPinAsync(partition, new PinOrPuk("4321", null)));

        Assert.Null(partition.PukLock);
        // The failure reported for the wrong PIN is PinOrPuk.
        Assert.Equal(ManagedCertificateAuthenticationFailures.PinOrPuk, wrong.Failure);
    }

    [Fact]
    public async Task WrongSmsCodesLockTheSmsSignInAndAnUnconfirmedSessionIsRefused()
    {
        var cert = await seedAsync();
        var sms = new ManagedCertificateAuthenticationSession { ManagedCertificateId = cert.Id, Code = "123456", ExpiresOn = DateTimeOffset.Now.AddMinutes(5) };

        ConfirmSmsAuthenticationResponse last = null!;
        // Submits wrong codes until the SMS sign-in reports Locked. The cap of 10 stops the loop
        // if it never locks. last is null on the first pass, which ?. handles.
        for (var i = 0; i < 10 && last?.Failure != ConfirmSmsAuthenticationFailures.Locked; i++)
            last = await withServiceAsync(s => s.SubmitAuthenticationCodeAsync(sms, "000000"));
        // The correct code is still refused once the lock is in place.
        var right = await withServiceAsync(s => s.SubmitAuthenticationCodeAsync(sms, "123456"));

        Assert.Equal(ConfirmSmsAuthenticationFailures.Locked, right.Failure);
        Assert.True(right.LockState.IsLocked);
        // Completing a session whose code was never confirmed throws an ApiException with
        // InvalidState.
        var unconfirmed = await Assert.ThrowsAsync<Melsano.Amplia.Site.Classes.ApiException>(() => withServiceAsync(s => s.CompleteSmsAuthenticationAsync(sms, new CompleteSmsAuthenticationRequest { Pin = "1234" })));
        Assert.Equal(ErrorCodes.InvalidState, unconfirmed.ErrorCode);
    }
}
