/*
 * Runs PSC services against a real PostgreSQL database. Each test class instance builds its own
 * service provider whose DbContext points at a uniquely named database; InitializeAsync applies
 * the migrations and DisposeAsync drops the database. Tests add rows in one scope, run the service
 * or job under test in a new scope, and read the outcome in a third. Each step therefore sees
 * committed rows and not entities still tracked by an earlier context. Services come either from
 * the container or are built by hand, with fakes or null for dependencies these paths leave alone.
 */
using Melsano.Psc.Api;
using Melsano.Psc.Site.Business;
using Melsano.Psc.Site.Classes;
using Melsano.Psc.Site.Configuration;
using Melsano.Psc.Site.Entities;
using Melsano.Psc.Site.Jobs;
using Melsano.Psc.Site.Services;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Grant.Id.Api;
using Grant.Id.Client;
using Melsano.Amplia.Client.CertificateManagement;
using Melsano.Psc.Api.Devices;
using Melsano.Psc.Api.Signatures;
using Microsoft.Extensions.Options;
using Melsano.Psc.Site.Business.Repositories;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Logging;
using OtpNet;

namespace Psc.Tests;

/// <summary>
/// PSC (031) on PostgreSQL (127.0.0.1:5432, user postgres, as .ci/run starts it; PSC_TEST_PGPORT
/// names another port): each test gets its own database, created by the site's Initial migration.
/// </summary>
public sealed class PscDatabaseTests : IAsyncLifetime
{
    /// <summary>
    /// xUnit creates a class instance per test, and each instance draws a new Guid, so no two tests
    /// share a database; the N format drops hyphens from the name.
    /// </summary>
    private readonly string connectionString = $"Host=127.0.0.1;Port={Environment.GetEnvironmentVariable("PSC_TEST_PGPORT") ?? "5432"};Username=postgres;Database=psc_{Guid.NewGuid():N}";
    /// <summary>
    /// Built in InitializeAsync, which xUnit runs before each test, and disposed in DisposeAsync.
    /// </summary>
    private ServiceProvider sp = null!;

    public async Task InitializeAsync()
    {
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddLocalization();
        // The ephemeral provider keeps data protection keys in memory only, so nothing is written
        // to disk and they vanish with the provider.
        services.AddDataProtection().UseEphemeralDataProtectionProvider();
        // The PostgreSQL context is registered under AppDbContext, with the OpenIddict entity
        // types the model includes.
        services.AddDbContext<AppDbContext, PostgresDbContext>(o => o.UseNpgsql(connectionString)
            .UseOpenIddict<PscApplication, PscAuthorization, PscScope, PscToken, Guid>());
        services.AddSingleton<ExceptionBuilder>();
        // Empty Configure calls register the options, so the services get their default values.
        services.Configure<MobileDiagnosticsCodeConfig>(_ => { });
        services.Configure<CertificateNotificationsConfig>(_ => { });
        services.AddSingleton<IExecutionLocator, ExecutionLocator>();
        services.AddScoped<SecretService>();
        services.AddScoped<CertificateNotificationService>();
        services.AddScoped<CheckExpirationOfCertificateNotificationsJob>();
        sp = services.BuildServiceProvider();
        using var scope = sp.CreateScope();
        // MigrateAsync creates the database if it is missing and applies every migration before
        // any test code runs.
        await scope.ServiceProvider.GetRequiredService<AppDbContext>().Database.MigrateAsync();
    }

    public async Task DisposeAsync()
    {
        // The database is dropped before the provider is disposed, because the context doing it
        // comes from that provider.
        using (var scope = sp.CreateScope())
            await scope.ServiceProvider.GetRequiredService<AppDbContext>().Database.EnsureDeletedAsync();
        await sp.DisposeAsync();
    }

    [Fact]
    public async Task InitialMigrationCreatesTheModelSchema()
    {
        using var scope = sp.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
        // No pending migrations means every migration in the assembly was applied; the empty
        // tables show the schema exists.
        Assert.Empty(await db.Database.GetPendingMigrationsAsync());
        Assert.Equal(0, await db.Certificates.CountAsync());
        Assert.Equal(0, await db.PendingSignatures.CountAsync());
    }

    [Fact]
    public async Task MobileDiagnosticCodeIsCheckedAgainstTheStoredSeed()
    {
        byte[] seed;
        using (var scope = sp.CreateScope())
        {
            // The start (AppInit) creates the seed once; a later instance reads the same one.
            scope.ServiceProvider.GetRequiredService<SecretService>().InitializeMobileDiagnosticCodeSeedIfNecessary();
        }
        using (var scope = sp.CreateScope())
        {
            var secrets = scope.ServiceProvider.GetRequiredService<SecretService>();
            // Read in a second scope, so the seed comes from the database and not from the
            // instance that created it.
            seed = await secrets.GetMobileDiagnosticCodeSeedAsync();
            var config = new MobileDiagnosticsCodeConfig();
            // The code uses the same period, hash mode and length as the default config the
            // service is given, so it matches the current time step.
            var code = new Totp(seed, (int)config.Period.TotalSeconds, config.HashMode, config.Length).ComputeTotp();

            await secrets.EnsureValidMobileDiagnosticCodeAsync(code);
            // Adding 5000 modulo 10000 changes a four-digit code to a different one: 1234 becomes
            // 6234, and 7000 becomes 2000.
            var wrong = ((int.Parse(code) + 5000) % 10000).ToString("D4");
            var ex = await Assert.ThrowsAsync<ApiException>(() => secrets.EnsureValidMobileDiagnosticCodeAsync(wrong));
            Assert.Equal(ErrorCodes.MobileDiagnosticCodeInvalid, ex.ErrorCode);
            // Creation, reading and both checks leave exactly one stored secret.
            Assert.Equal(1, await scope.ServiceProvider.GetRequiredService<AppDbContext>().Secrets.CountAsync());
        }
    }

    [Fact]
    public async Task ExpirationJobMarksOnlyOverdueOpenNotifications()
    {
        Guid overdue, closed, future;
        using (var scope = sp.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            var certificate = newCertificate();
            db.Certificates.Add(certificate);
            // The notifications share one certificate and differ only in status and expiration,
            // one day past or one day ahead.
            CertificateNotification notification(CertificateNotificationStatus status, int days) => new()
            {
                Id = Guid.NewGuid(), Certificate = certificate, Name = "n", Details = "d", Status = status,
                ActionId = Guid.NewGuid(), ExpirationDate = DateTimeOffset.UtcNow.AddDays(days),
            };
            // Order matters: the ids are taken by index as overdue and sent, overdue and closed,
            // and future and sent.
            var list = new[] { notification(CertificateNotificationStatus.Sent, -1), notification(CertificateNotificationStatus.Closed, -1), notification(CertificateNotificationStatus.Sent, 1) };
            db.CertificateNotifications.AddRange(list);
            await db.SaveChangesAsync();
            (overdue, closed, future) = (list[0].Id, list[1].Id, list[2].Id);
        }
        using (var scope = sp.CreateScope())
        {
            // null is passed for the job's context argument.
            await scope.ServiceProvider.GetRequiredService<CheckExpirationOfCertificateNotificationsJob>().RunAsync(null!);
        }
        using (var scope = sp.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            async Task<CertificateNotificationStatus> status(Guid id) => (await db.CertificateNotifications.SingleAsync(n => n.Id == id)).Status;
            // Only a Sent notification past its expiration becomes ExpiredWithoutAction; a Closed
            // one keeps its status even when overdue, and a future one stays Sent.
            Assert.Equal(CertificateNotificationStatus.ExpiredWithoutAction, await status(overdue));
            Assert.Equal(CertificateNotificationStatus.Closed, await status(closed));
            Assert.Equal(CertificateNotificationStatus.Sent, await status(future));
        }
    }

    [Fact]
    public async Task LoginFromAKnownDeviceRotatesItsGrantIdTokens()
    {
        var revoked = new List<string>();
        // The fake accepts only RevokeTokenAsync and records the token passed as argument 1.
        var grantId = Fake<IGrantIdUserService>.Create((m, a) =>
        {
            Assert.Equal(nameof(IGrantIdUserService.RevokeTokenAsync), m.Name);
            revoked.Add((string)a[1]!);
            // A token Grant ID no longer knows counts as revoked.
            return a[1] is "refresh-1" ? Task.FromException(new GrantIdApiException(ErrorCode.Token_NotFound, "gone")) : Task.CompletedTask;
        });
        // Any certificate management call fails the test, so a login without pairing must never
        // reach it.
        var amplia = Fake<IAmpliaCertificateManagementService>.Create((m, a) => throw new InvalidOperationException("no pairing, no Amplia call"));
        var data = new DeviceData { Name = "Phone", Platform = "android", PlatformVersion = "14", PlatformDeviceId = "dev-1" };

        // Each login uses a fresh scope and context, as separate requests would, and registers the
        // same device data for the same subject.
        async Task<Device> login(string access, string refresh)
        {
            using var scope = sp.CreateScope();
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            var exception = scope.ServiceProvider.GetRequiredService<ExceptionBuilder>();
            var devices = new DeviceService(db, exception, new DeviceRepository(db, exception), new UserRepository(db, exception, null!),
                amplia, grantId, NullLogger<DeviceService>.Instance);
            return await devices.RegisterDeviceLoginAsync("sub-maria", data, access, refresh);
        }

        using (var scope = sp.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            db.Users.Add(new User { Id = Guid.NewGuid(), Name = "Maria", Subject = "sub-maria", EmailAddress = "maria@example.com" });
            await db.SaveChangesAsync();
        }
        // The first login has no earlier tokens, so it revokes nothing.
        var first = await login("access-1", "refresh-1");
        // The changed platform version lets the test check that a repeat login updates the stored
        // device.
        data.PlatformVersion = "15";
        var second = await login("access-2", "refresh-2");

        // The second login matches the existing device instead of adding one.
        Assert.Equal(first.Id, second.Id);
        // Only the previous pair is revoked; the not-found failure on refresh-1 does not stop the
        // login.
        Assert.Equal(new[] { "access-1", "refresh-1" }, revoked);
        using (var scope = sp.CreateScope())
        {
            var device = await scope.ServiceProvider.GetRequiredService<AppDbContext>().Devices.SingleAsync();
            // The single stored device now holds the newest tokens and platform version.
            Assert.Equal(("access-2", "refresh-2", "15"), (device.AccessTokenKey, device.RefreshTokenKey, device.PlatformVersion));
        }
    }

    /// <summary>
    /// A certificate row with every required column filled; it is valid from a day ago until a year
    /// ahead.
    /// </summary>
    private static Certificate newCertificate() => new()
    {
        Id = Guid.NewGuid(), ManagedCertificateId = Guid.NewGuid(), SubjectName = "Maria", SubjectIdentifier = "12345678909",
        CertificateType = "A1", CertificateAuthority = "CA", Thumbprint = "T", SerialNumber = "1", OrderNumber = "ORD-1",
        ValidityStartDate = DateTimeOffset.UtcNow.AddDays(-1), ValidityEndDate = DateTimeOffset.UtcNow.AddYears(1),
    };

    [Fact]
    public async Task PendingSignatureIsSignedOnlyByAPairedUserWhileItIsOpen()
    {
        var maria = new User { Id = Guid.NewGuid(), Name = "Maria", Subject = "sub-maria", EmailAddress = "maria@example.com" };
        var joao = new User { Id = Guid.NewGuid(), Name = "Joao", Subject = "sub-joao", EmailAddress = "joao@example.com" };
        var certificate = newCertificate();
        // The SHA-256 hash stored on both pending signatures and expected back unchanged.
        var hash = System.Security.Cryptography.SHA256.HashData("document"u8);
        CertificateNotification notification(int days) => new()
        {
            Id = Guid.NewGuid(), Certificate = certificate, Name = "Contract", Details = "d", Status = CertificateNotificationStatus.Sent,
            ActionId = Guid.NewGuid(), ActionType = CertificateNotificationActionTypes.PendingSignature, ExpirationDate = DateTimeOffset.UtcNow.AddDays(days),
        };
        // open expires tomorrow and lapsed expired yesterday; both carry the same certificate and
        // hash.
        var open = new PendingSignature { Id = Guid.NewGuid(), CertificateNotification = notification(1), HashToBeSigned = hash };
        var lapsed = new PendingSignature { Id = Guid.NewGuid(), CertificateNotification = notification(-1), HashToBeSigned = hash };
        using (var scope = sp.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            db.AddRange(maria, joao, certificate, open, lapsed);
            // Only the first user is paired with the certificate; the second user exists but is
            // not paired.
            db.PairedUsers.Add(new PairedUser { Id = Guid.NewGuid(), User = maria, Certificate = certificate, DatePaired = DateTimeOffset.UtcNow });
            await db.SaveChangesAsync();
        }

        using (var scope = sp.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            var exception = scope.ServiceProvider.GetRequiredService<ExceptionBuilder>();
            // UserService gets only a repository here; the null dependencies and empty config are
            // outside this path.
            var users = new UserService(NullLogger<UserService>.Instance, exception, null!, null!, null!, new UserRepository(db, exception, null!), null!,
                Options.Create(new AppGeneralConfig()), Options.Create(new Melsano.Spa.Engine.Configuration.OidcConfig()));
            var service = new PendingSignatureService(db, exception, NullLogger<PendingSignatureService>.Instance, null!, users,
                new PendingSignatureRepository(db, exception), scope.ServiceProvider.GetRequiredService<CertificateNotificationService>(),
                null!, null!, Options.Create(new PendingSignaturesConfig()), null!);
            // A single-signature session on this certificate; after the hash is prepared, CanSign
            // and EnsureSingleSignature must both be true.
            var claims = new SignatureAuthorizationClaims(certificate.Id, "amplia-session", Scopes.SingleSignature);

            var pending = await service.GetPairedPendingSignatureAsync(open.Id, db.Users.Single(u => u.Id == maria.Id));
            var toSign = await service.CreateToSignHashDataAsync(pending, claims);
            // The stored hash comes back unchanged, to be signed in the CMS format.
            Assert.Equal(SignatureFormats.CMS, toSign.SignatureFormat);
            Assert.Equal(hash, toSign.Hash);
            Assert.True(claims.CanSign && claims.EnsureSingleSignature);

            // The unpaired user is refused at fetch time, before any hash is prepared.
            var notPaired = await Assert.ThrowsAsync<ApiException>(() => service.GetPairedPendingSignatureAsync(open.Id, db.Users.Single(u => u.Id == joao.Id)));
            Assert.Equal(ErrorCodes.CERTIFICATE_NOT_ASSOCIATED_WITH_USER, notPaired.ErrorCode);

            // Fetching the lapsed pending signature still works for the paired user; the expiry is
            // enforced when the hash is requested.
            var late = await service.GetPairedPendingSignatureAsync(lapsed.Id, db.Users.Single(u => u.Id == maria.Id));
            var expired = await Assert.ThrowsAsync<ApiException>(() => service.CreateToSignHashDataAsync(late, claims));
            Assert.Equal(ErrorCodes.NotificationExpiredWithoutAction, expired.ErrorCode);
        }
    }

    [Fact]
    public async Task PushJobWithFirebaseOffFailsForHangfireToRetryAndLeavesTheNotificationUnsent()
    {
        var maria = new User { Id = Guid.NewGuid(), Name = "Maria", Subject = "sub-maria", EmailAddress = "maria@example.com" };
        // The device has a messaging token, so the push is addressable.
        var device = new Device { Id = Guid.NewGuid(), User = maria, Platform = "android", PlatformDeviceId = "dev-1", Name = "Phone", FriendlyName = "Phone", CloudMessagingToken = "fcm-token" };
        // Subject and content are JSON with a Default entry; SendDate tells whether the push was
        // already sent.
        Notification push(DateTimeOffset? sent) => new()
        {
            Id = Guid.NewGuid(), Type = NotificationTypes.Push, RecipientType = RecipientTypes.Push, Recipient = device.Id.ToString(), User = maria,
            Subject = "{\"Default\":\"Sign\"}", Content = "{\"Default\":\"A document waits\"}", SendDate = sent,
        };
        var unsent = push(null);
        var sent = push(DateTimeOffset.UtcNow.AddMinutes(-1));
        using (var scope = sp.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            db.AddRange(maria, device, unsent, sent);
            await db.SaveChangesAsync();
        }

        SendPushNotificationJob job(IServiceScope scope)
        {
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            var exception = scope.ServiceProvider.GetRequiredService<ExceptionBuilder>();
            var notifications = new NotificationRepository(db, exception, null!, null!, null!);
            // A default FirebaseConfig leaves cloud messaging disabled, so sending throws
            // InvalidOperationException.
            var cloudMessaging = new CloudMessagingService(exception, NullLogger<CloudMessagingService>.Instance, Options.Create(new FirebaseConfig()), null!);
            var service = new NotificationService(db, notifications, cloudMessaging, new DeviceRepository(db, exception), null!, null!, NullLogger<NotificationService>.Instance, null!);
            // The job gets a new ExecutionLocator and the scope's logger factory.
            return new SendPushNotificationJob(scope.ServiceProvider.GetRequiredService<ILoggerFactory>(), new ExecutionLocator(),
                NullLogger<SendPushNotificationJob>.Instance, exception, service, notifications);
        }

        using (var scope = sp.CreateScope())
        {
            // The unsent push reaches the disabled messaging service, and the job lets the
            // exception through instead of swallowing it.
            var ex = await Assert.ThrowsAsync<InvalidOperationException>(() => job(scope).RunAsync(unsent.Id, null!));
            Assert.Contains("not enabled", ex.Message);
            // An already sent push is skipped before Firebase is asked.
            await job(scope).RunAsync(sent.Id, null!);
        }
        using (var scope = sp.CreateScope())
        {
            // The failed run records no send date, so a later run still finds the notification
            // unsent.
            Assert.Null((await scope.ServiceProvider.GetRequiredService<AppDbContext>().Notifications.SingleAsync(n => n.Id == unsent.Id)).SendDate);
        }
    }
}
