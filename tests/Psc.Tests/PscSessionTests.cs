/*
 * Exercises the two session services that keep a flow's state in blob storage, round-tripping
 * sessions through create, read and update. build wires each test a fresh container over a
 * temporary file-system folder, ephemeral data protection and a settable clock. The clock is
 * returned alongside the provider, so a test can move time past a session's lifetime and back.
 * CertificateIssueSessionService is checked for expiry and e-mail matching, and
 * SmsAuthenticationSessionService for its device binding and its code-verified flag.
 */
using Melsano.Abstractions;
using Melsano.Amplia.Client;
using Melsano.Psc.Api;
using Melsano.Psc.Site.Business;
using Melsano.Psc.Site.Classes;
using Melsano.Psc.Site.Configuration;
using Melsano.Psc.Site.Services;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Psc.Tests;

/// <summary>
/// PSC (031) keeps each flow's state, with its Amplia session, in blob storage; the app holds
/// only the session id. Blob storage here is the file-system provider, as a site configures it.
/// </summary>
public class PscSessionTests
{
    /// <summary>
    /// Replaces system time so expiry can be tested without waiting; Now starts at the real UTC
    /// time and tests shift it.
    /// </summary>
    private class Clock : ITimeProvider
    {
        public DateTimeOffset Now { get; set; } = DateTimeOffset.UtcNow;
    }

    private static (ServiceProvider, Clock) build()
    {
        var clock = new Clock();
        // CreateTempSubdirectory makes a new folder on every call, so sessions from one test are
        // never visible to another.
        var section = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["BlobStorage:Type"] = "FileSystem",
            ["BlobStorage:Path"] = Directory.CreateTempSubdirectory("psc-blobs").FullName,
        }).Build().GetSection("BlobStorage");
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddLocalization();
        // The ephemeral provider keeps its keys in memory, so no key files are written for the
        // test.
        services.AddDataProtection().UseEphemeralDataProtectionProvider();
        services.AddBlobStorage<BlobStorageFolders>().AddFileSystem().Configure(section);
        services.AddSingleton<BlobStorage>();
        services.AddSingleton<ExceptionBuilder>();
        services.AddSingleton<ITimeProvider>(clock);
        // Lifetimes stay at their defaults; the test below relies on a two-hour jump passing the
        // issue session's lifetime.
        services.Configure<LifetimesConfig>(_ => { });
        services.AddScoped<CertificateIssueSessionService>();
        services.AddScoped<SmsAuthenticationSessionService>();
        return (services.BuildServiceProvider(), clock);
    }

    [Fact]
    public async Task IssueSessionKeepsTheAmpliaSessionUntilItExpires()
    {
        var (sp, clock) = build();
        var service = sp.GetRequiredService<CertificateIssueSessionService>();

        var id = await service.CreateAsync(new ManagedCertificateIssueSession { State = "s1" }, "0012", "Ana@Mail.Test");
        var (data, amplia) = await service.GetAsync(id);
        amplia.State = "s2";
        await service.UpdateAmpliaSessionAsync(data, amplia);

        Assert.Equal("s2", (await service.GetAsync(id)).Item2.State);
        Assert.True(await service.HasValidIssueSessionForEmailAsync(id, "ana@mail.test"));
        Assert.False(await service.HasValidIssueSessionForEmailAsync(id, "bob@mail.test"));

        // Two hours later the session is past its lifetime and reading it gives ExpiredTicket.
        clock.Now = clock.Now.AddHours(2);
        var ex = await Assert.ThrowsAsync<ApiException>(() => service.GetAsync(id));
        Assert.Equal(ErrorCodes.ExpiredTicket, ex.ErrorCode);
        // Back at the original time the same id gives InvalidTicket, so the expired read is not
        // repeatable: once reported as expired, the session counts as unknown.
        clock.Now = clock.Now.AddHours(-2);
        Assert.Equal(ErrorCodes.InvalidTicket, (await Assert.ThrowsAsync<ApiException>(() => service.GetAsync(id))).ErrorCode);
    }

    [Fact]
    public async Task SmsSessionBelongsToItsDeviceAndNeedsTheVerifiedCode()
    {
        var (sp, _) = build();
        var service = sp.GetRequiredService<SmsAuthenticationSessionService>();
        var device = Guid.NewGuid();
        var id = await service.CreateAsync(new ManagedCertificateAuthenticationSession { State = "a" }, Guid.NewGuid(), device, "user-1");

        // A different device id is rejected even for the right user.
        await Assert.ThrowsAsync<ApiException>(() => service.GetAsync(id, Guid.NewGuid(), "user-1", false));
        // Asking for a verified session before UpdateWithCodeVerifiedAsync has run is rejected
        // too.
        await Assert.ThrowsAsync<ApiException>(() => service.GetAsync(id, device, "user-1", true));

        var (data, amplia) = await service.GetAsync(id, device, "user-1", false);
        await service.UpdateWithCodeVerifiedAsync(data, amplia);
        Assert.Equal("a", (await service.GetAsync(id, device, "user-1", true)).Item2.State);
        // An id that was never issued gives InvalidTicket.
        Assert.Equal(ErrorCodes.InvalidTicket, (await Assert.ThrowsAsync<ApiException>(() => service.GetAsync("not-a-session", device, "user-1", false))).ErrorCode);
    }
}
