/*
 * Builds the site's real host from its Program with PostgreSQL on a fresh database and file-system
 * blob storage in a temporary directory. OIDC and background jobs are off, root password login is
 * on, and requests are served through an in-memory TestServer. The full start is expected to throw
 * at the PKI SDK licence; the generic host is then started, and two organizations are saved.
 * Requests go over HTTP through clients from the collection helper that act in the first
 * organization.
 */
using System.Net;
using System.Net.Http.Json;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Engine;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.TestHost;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Signer.Tests;

/// <summary>
/// Over HTTP, the engine's routes in the site as its Program builds it (served after the start stopped at
/// the PKI SDK licence, the database migrated): the root login succeeds and records the root user's
/// creation; the users list answers an organization's administrator and refuses a member; the subscriptions
/// list gives the administrator its own organization, not every one of the installation, and no update.
/// </summary>
[Collection(SignerSite.Collection)]
public class SiteEngineRoutesTests : IAsyncLifetime
{
    private IHost host = null!;
    /// <summary>
    /// The callers belong to org, while other exists to show that an administrator can neither list
    /// nor change a second organization.
    /// </summary>
    private readonly Subscription org = new() { Id = Guid.NewGuid(), Name = "Org", CreationDate = DateTimeOffset.Now, UpdateDate = DateTimeOffset.Now };
    private readonly Subscription other = new() { Id = Guid.NewGuid(), Name = "Other", CreationDate = DateTimeOffset.Now, UpdateDate = DateTimeOffset.Now };

    public async Task InitializeAsync()
    {
        // The root password is hashed with the identity password hasher and passed as a setting,
        // so the login endpoint can check the plain password the test sends.
        var hash = new PasswordHasher<User>().HashPassword(new User(), "root-secret");
        // A unique database name per test instance, so hosts in the collection never share data.
        var database = $"signer_host_{Guid.NewGuid():N}";
        host = Melsano.Signer.Site.Program.CreateHostBuilder([
            "--General:DatabaseProvider=Postgres", "--General:AutoUpdateDatabase=true", "--Oidc:Enabled=false",
            $"--ConnectionStrings:DefaultConnection={SignerSite.Server};Database={database}",
            "--BlobStorage:Type=FileSystem", $"--BlobStorage:Path={Directory.CreateTempSubdirectory("signer-host").FullName}",
            "--General:SiteUrl=https://signer.example.com/", "--PkiSuite:SdkLicense=AAAA", "--General:ProcessBackgroundJobs=false",
            "--General:RootAuthenticationEnabled=true", $"--General:RootPasswordHash={hash}",
            "--Logging:LogLevel:Default=Warning", "--hostBuilder:reloadConfigOnChange=false",
        ]).ConfigureServices(s => s.AddSingleton<IServer, TestServer>()).Build();
        // The first start must throw because the licence setting is not accepted by the PKI SDK;
        // the plain host start that follows is what the tests are served by.
        await Assert.ThrowsAnyAsync<Exception>(() => host.StartMelsanoSpaAsync());
        await host.StartAsync();
        using var scope = host.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
        db.AddRange(org, other);
        await db.SaveChangesAsync();
    }

    public async Task DisposeAsync()
    {
        // Stops the host, then hands it to the collection helper for its own cleanup.
        await host.StopAsync();
        await SignerSite.StopAsync(host);
    }

    /// <summary>
    /// HTTP client for the given organization role plus any root roles, always acting in org.
    /// </summary>
    private Task<HttpClient> callerAsync(Roles role, params RootRoles[] rootRoles) => SignerSite.CallerAsync(host, org.Id, role, rootRoles);

    [Fact]
    public async Task Root_login_is_recorded_and_engine_routes_answer_by_the_granted_names()
    {
        // A client with no credentials posts the root password. Success must also create the root
        // user, seen as a CreateUser event on the root agent id.
        var login = await host.GetTestServer().CreateClient().PostAsJsonAsync("api/root-auth", new { rootPassword = "root-secret" });
        Assert.Equal(HttpStatusCode.OK, login.StatusCode);
        Assert.Equal("Success", (string?)JObject.Parse(await login.Content.ReadAsStringAsync())["result"]);
        using (var scope = host.Services.CreateScope())
            Assert.Contains(await scope.ServiceProvider.GetRequiredService<AppDbContext>().Events.Where(e => e.EntityId == EngineConstants.RootAgentId).ToListAsync(),
                e => e.Type == EventTypes.CreateUser);

        var admin = await callerAsync(Roles.Administrator);
        var member = await callerAsync(Roles.Signer);
        // The users list requires the Administrator role; a Signer gets 403.
        Assert.Equal(HttpStatusCode.OK, (await admin.GetAsync("api/users")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await member.GetAsync("api/users")).StatusCode);
        var subscriptions = JArray.Parse(await (await admin.GetAsync("api/subscriptions")).Content.ReadAsStringAsync());
        // Only org comes back, not other, and renaming other is forbidden.
        Assert.Equal([org.Id], subscriptions.Select(s => (Guid)s["id"]!));
        Assert.Equal(HttpStatusCode.Forbidden, (await admin.PutAsJsonAsync($"api/subscriptions/{other.Id}", new { name = "Renamed" })).StatusCode);
        // The engine's Edit is also every member's document edit: an agent's lock stays the root Admin's.
        Guid agentId;
        using (var scope = host.Services.CreateScope())
            agentId = (await scope.ServiceProvider.GetRequiredService<AppDbContext>().Applications.FirstAsync()).Id;
        Assert.Equal(HttpStatusCode.Forbidden, (await admin.PutAsJsonAsync($"api/agents/{agentId}/lock-status", new { isLocked = true })).StatusCode);
    }
}
