using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.Spa.Engine;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;

namespace AmpliaRegNg.Tests;

/// <summary>
/// The site as its Program builds it (Startup, ServicesStartup) on a new PostgreSQL database, started up
/// to the PKI SDK licence (the database is migrated and Hangfire installed by then); its controllers and
/// services are used from the host's container behind that stop.
/// </summary>
public static class RegNgSite
{
    public const string Server = "Host=127.0.0.1;Port=5432;Username=postgres";

    /// <summary>The site's hosts run one at a time: Hangfire keeps its storage in a process-wide static.</summary>
    public const string Collection = "regng site";

    public static async Task<(IHost host, EngineStartupException stop)> StartAsync(params string[] settings)
    {
        var host = build(settings);
        var stop = await Assert.ThrowsAsync<EngineStartupException>(() => host.StartMelsanoSpaAsync());
        return (host, stop);
    }

    /// <summary>
    /// The site started whole with an in-process test server, on a PKI SDK licence setting that decodes
    /// but is no licence: the engine logs that the licence failed to load and goes on; each use of the
    /// PKI SDK then refuses.
    /// </summary>
    public static async Task<IHost> ServeAsync(params string[] settings)
    {
        var host = build([.. settings, "--PkiSuite:SdkLicense=AAAA", "--General:ProcessBackgroundJobs=false"], s => s.AddSingleton<IServer, TestServer>());
        await host.StartMelsanoSpaAsync();
        await host.StartAsync();
        return host;
    }

    /// <summary>A certification and registration authority and a Brazil e-CPF A1 type, recorded as the init-data command records them.</summary>
    /// <summary>Drops the host's database, then stops it.</summary>
    public static async Task StopAsync(IHost host)
    {
        using (var scope = host.Services.CreateScope())
            await scope.ServiceProvider.GetRequiredService<AppDbContext>().Database.EnsureDeletedAsync();
        await host.StopAsync();
        host.Dispose();
    }

    public static async Task<(Guid raId, Guid typeId)> SeedBrazilAuthoritiesAsync(IServiceProvider services)
    {
        var db = services.GetRequiredService<Melsano.AmpliaRegNg.Site.Entities.AppDbContext>();
        var now = DateTimeOffset.UtcNow;
        var representant = new LegalRepresentant { Id = Guid.NewGuid(), Name = "ANA", Identifier = "11111111111", BirthDate = now.Date, Phone = "+5561955555555", EmailAddress = "ana@example.com", Responsability = "R", Identification = "1", IdentificationExpediter = "EX", IdentificationFederativeUnit = "DF" };
        var responsible = new Responsible { Id = Guid.NewGuid(), Name = "ANA", Identifier = "11111111111", BirthDate = now.Date, Phone = "+5561955555555", EmailAddress = "ana@example.com" };
        var ca = new CertificationAuthority { Id = Guid.NewGuid(), Name = "[CA] Test", CorporateName = "Test", Cnpj = "11222333000181", LegalRepresentant = representant, Responsible = responsible, EmailAddress = "ca@example.com", Phone = "+5561955555555", Country = "Brazil", ZipCode = "70000000", Street = "S", AddressNumber = "1", District = "D", City = "Brasilia", StateCode = "DF", ProcessNumber = "1", Status = SubscriptionStatus.Active, CreationDate = now, UpdateDate = now, AmpliaCaId = Guid.NewGuid() };
        var ra = new RegistrationAuthority { Id = Guid.NewGuid(), Name = "[RA] Test", CorporateName = "Test", Cnpj = "11222333000181", LegalRepresentant = representant, Responsible = responsible, EmailAddress = "ra@example.com", Phone = "+5561955555555", Country = "Brazil", ZipCode = "70000000", Street = "S", AddressNumber = "1", District = "D", City = "Brasilia", StateCode = "DF", ProcessNumber = "1", Status = SubscriptionStatus.Active, CreationDate = now, UpdateDate = now, CertificationAuthority = ca };
        var type = new BrazilCertificateType { Id = Guid.NewGuid(), Name = "e-CPF A1", CertificationAuthority = ca, KeyMediaType = KeyMediaTypes.A1, BrazilType = PkiBrazilCertificateTypes.Personal, CreationDate = now, UpdateDate = now, DocumentsStepEnabled = true, ValidityOptions = [new(1, 0, 0)], Policies = [new() { Oid = "2.16.76.1.2.1.62", StatementUrl = "https://ca.example/pc.pdf" }] };
        db.AddRange(ca, ra, type);
        await db.SaveChangesAsync();
        // Recorded past the site's services, so its subscription cache (loaded at start) is refreshed.
        await services.GetRequiredService<Melsano.AmpliaRegNg.Site.Services.SubscriptionCache>().RefreshAsync();
        return (ra.Id, type.Id);
    }

    /// <summary>An application holding the role on the subscription (and the root role), its key made as the engine makes it; returns the API key.</summary>
    public static async Task<string> ApplicationKeyAsync(IHost host, Guid subscriptionId, Roles role, RootRoles? rootRole = null)
    {
        var subKey = System.Security.Cryptography.RandomNumberGenerator.GetBytes(16);
        var application = new Application { Id = Guid.NewGuid(), Name = role.ToString(), RootRoles = rootRole == null ? [] : [rootRole.Value] };
        var key = new ApplicationKey
        {
            Id = Guid.NewGuid(), Application = application, Description = "tests",
            Hash = host.Services.GetRequiredService<Melsano.Spa.Engine.Authentication.IApiKeyHasher>().HashKey(subKey),
            DateCreated = DateTimeOffset.Now, DateExpires = DateTimeOffset.Now.AddYears(1),
        };
        using var scope = host.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<Melsano.AmpliaRegNg.Site.Entities.AppDbContext>();
        db.AddRange(key, new SubscriptionAccess { Agent = application, AgentId = application.Id, SubscriptionId = subscriptionId, Roles = [role] });
        await db.SaveChangesAsync();
        return new Melsano.Spa.Engine.Authentication.StructuredApiKey(key.Id, subKey, application.Name).Encode();
    }

    static IHost build(string[] settings, Action<IServiceCollection>? services = null)
    {
        return Melsano.AmpliaRegNg.Site.Program.CreateHostBuilder(new[]
        {
            "--General:DatabaseProvider=Postgres", "--General:AutoUpdateDatabase=true",
            $"--ConnectionStrings:DefaultConnection={Server};Database=regng_host_{Guid.NewGuid():N}",
            "--BlobStorage:Type=FileSystem", $"--BlobStorage:Path={Directory.CreateTempSubdirectory("regng").FullName}",
            "--General:Flavour=ALR_BRAZIL", "--Oidc:Enabled=false", "--Email:Type=MailKit", "--SMS:Type=EmailDump", "--General:SiteUrl=https://ampliareg.example.com/", "--Logging:LogLevel:Default=Warning", "--hostBuilder:reloadConfigOnChange=false",
        }.Concat(settings).ToArray()).ConfigureServices(services ?? (_ => { })).Build();
    }
}
