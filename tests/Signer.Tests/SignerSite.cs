using Melsano.Spa.Engine;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Xunit;

namespace Signer.Tests;

/// <summary>
/// The site as its Program builds it (the site's own Startup) on a new PostgreSQL database, started up to
/// the PKI SDK licence (the database is migrated by then); its services are used behind that stop.
/// </summary>
public static class SignerSite
{
    public const string Server = "Host=127.0.0.1;Port=5432;Username=postgres;Command Timeout=120";

    /// <summary>Host tests run one at a time: Hangfire keeps its storage process-wide (JobStorage.Current).</summary>
    public const string Collection = "Signer site host";

    /// <summary>
    /// Starts the site on a PKI SDK licence setting that decodes but is no licence: the engine logs that it
    /// failed to load and goes on; the site's initializer then refuses to start.
    /// </summary>
    public static async Task<(IHost host, string database, Exception stop)> StartAsync(params string[] settings)
    {
        var database = $"signer_host_{Guid.NewGuid():N}";
        var host = Melsano.Signer.Site.Program.CreateHostBuilder(new[]
        {
            "--General:DatabaseProvider=Postgres", "--General:AutoUpdateDatabase=true", "--Oidc:Enabled=false",
            $"--ConnectionStrings:DefaultConnection={Server};Database={database}",
            "--BlobStorage:Type=FileSystem", $"--BlobStorage:Path={Directory.CreateTempSubdirectory("signer-host").FullName}",
            "--General:SiteUrl=https://signer.example.com/", "--PkiSuite:SdkLicense=AAAA",
            "--Logging:LogLevel:Default=Warning",
            // One host per test class: no settings-file watchers (each takes one of the user's few inotify instances).
            "--hostBuilder:reloadConfigOnChange=false",
        }.Concat(settings).ToArray()).Build();
        var stop = await Assert.ThrowsAnyAsync<Exception>(() => host.StartMelsanoSpaAsync());
        return (host, database, stop);
    }

    /// <summary>A client calling the served host with a new application's API key, holding the role in the organization
    /// (and the root roles given).</summary>
    public static async Task<HttpClient> CallerAsync(IHost host, Guid organizationId, Melsano.Signer.Api.Roles role, params Melsano.Signer.Api.RootRoles[] rootRoles)
    {
        var app = new Melsano.Signer.Site.Entities.Application { Id = Guid.NewGuid(), Name = Guid.NewGuid().ToString("N"), SubscriptionId = organizationId, RootRoles = [.. rootRoles] };
        app.AppSubscriptions.Add(new Melsano.Signer.Site.Entities.SubscriptionAccess { SubscriptionId = organizationId, Roles = [role] });
        var subKey = System.Security.Cryptography.RandomNumberGenerator.GetBytes(16);
        using var scope = host.Services.CreateScope();
        var key = new Melsano.Signer.Site.Entities.ApplicationKey { Id = Guid.NewGuid(), Application = app, Hash = scope.ServiceProvider.GetRequiredService<Melsano.Spa.Engine.Authentication.IApiKeyHasher>().HashKey(subKey), Description = "tests", DateCreated = DateTimeOffset.Now, DateExpires = DateTimeOffset.Now.AddYears(1) };
        var db = scope.ServiceProvider.GetRequiredService<Melsano.Signer.Site.Entities.AppDbContext>();
        db.Add(key);
        await db.SaveChangesAsync();
        var client = Microsoft.AspNetCore.TestHost.HostBuilderTestServerExtensions.GetTestServer(host).CreateClient();
        client.DefaultRequestHeaders.Add("X-Api-Key", new Melsano.Spa.Engine.Authentication.StructuredApiKey(key.Id, subKey, "tests").Encode());
        return client;
    }

    /// <summary>Drops the host's database, then disposes of the host.</summary>
    public static async Task StopAsync(IHost host)
    {
        using (var scope = host.Services.CreateScope())
            await scope.ServiceProvider.GetRequiredService<Melsano.Signer.Site.Entities.AppDbContext>().Database.EnsureDeletedAsync();
        host.Dispose();
    }
}

[CollectionDefinition(SignerSite.Collection, DisableParallelization = true)]
public class SignerSiteCollection
{
}
