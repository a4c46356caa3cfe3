using System.Security.Claims;
using Melsano.Psc.Site.Entities;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.TestHost;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

// One site host at a time: Hangfire keeps its storage process-wide (JobStorage.Current, which each host's
// job storage is taken from), so a host started in parallel would point it at another test's database.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Psc.Tests;

/// <summary>
/// Jobs behind the licence check: the host is built as Program builds it (the site's own
/// registrations, on PostgreSQL, its own database per test), and the controllers, services, jobs
/// and commands run from its container. Outside services (Amplia) may be replaced per test.
/// </summary>
public abstract class PscHostTests : IAsyncLifetime
{
    protected readonly string database = $"psc_host_{Guid.NewGuid():N}";
    protected IHost host = null!;

    protected virtual void ConfigureOutsideServices(IServiceCollection services) { }

    // Settings a test class adds to the start's.
    protected virtual string[] Settings => [];

    // Served: the host is started (application start, then the web host on a test server) and called over HTTP.
    protected virtual bool Served => false;

    // Over HTTPS, as the OAuth server takes only HTTPS requests.
    protected HttpClient http() => new(host.GetTestServer().CreateHandler()) { BaseAddress = new Uri("https://localhost/") };

    public async Task InitializeAsync()
    {
        host = Melsano.Psc.Site.Program.CreateHostBuilder(new[]
        {
            "--General:DatabaseProvider=Postgres", "--Oidc:Enabled=false", "--General:SiteUrl=https://psc.example.com/",
            "--PkiSuite:SdkLicense=" + Convert.ToBase64String("no licence"u8.ToArray()),
            $"--ConnectionStrings:DefaultConnection=Host=127.0.0.1;Port={Environment.GetEnvironmentVariable("PSC_TEST_PGPORT") ?? "5432"};Username=postgres;Database={database}",
            "--BlobStorage:Type=FileSystem", $"--BlobStorage:Path={Directory.CreateTempSubdirectory("psc").FullName}",
            "--Logging:LogLevel:Default=Warning",
        }.Concat(Served ? ["--General:AutoUpdateDatabase=true", "--General:ProcessBackgroundJobs=false", "--hostBuilder:reloadConfigOnChange=false", "--SigningCertificate:PfxContent=" + tokenSigningPfx()] : [])
            .Concat(Settings).ToArray())
            .ConfigureServices(s => { if (Served) s.AddSingleton<IServer, TestServer>(); }).ConfigureServices(ConfigureOutsideServices).Build();
        using (var scope = host.Services.CreateScope())
            await scope.ServiceProvider.GetRequiredService<AppDbContext>().Database.MigrateAsync();
        if (Served)
        {
            await host.StartMelsanoSpaAsync();
            await host.StartAsync();
        }
    }

    // The OAuth server's token signing certificate (the start requires one).
    private static string tokenSigningPfx()
    {
        using var key = System.Security.Cryptography.RSA.Create(2048);
        var request = new System.Security.Cryptography.X509Certificates.CertificateRequest("CN=PSC tokens", key,
            System.Security.Cryptography.HashAlgorithmName.SHA256, System.Security.Cryptography.RSASignaturePadding.Pkcs1);
        using var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
        return Convert.ToBase64String(certificate.Export(System.Security.Cryptography.X509Certificates.X509ContentType.Pfx, ""));
    }

    public async Task DisposeAsync()
    {
        if (Served) await host.StopAsync();
        using (var scope = host.Services.CreateScope())
            await scope.ServiceProvider.GetRequiredService<AppDbContext>().Database.EnsureDeletedAsync();
        host.Dispose();
    }

    protected static T controller<T>(IServiceScope scope, ClaimsPrincipal user = null) where T : ControllerBase
    {
        var c = ActivatorUtilities.CreateInstance<T>(scope.ServiceProvider);
        c.ControllerContext = new ControllerContext { HttpContext = new DefaultHttpContext { RequestServices = scope.ServiceProvider, User = user ?? new ClaimsPrincipal() } };
        return c;
    }

    // As the engine's action filter does: the business service acts for the signed-in user, whose
    // device (if any) is named by the X-Device-Id header.
    protected static async Task<T> controller<T>(IServiceScope scope, User user, Guid? device = null) where T : Melsano.Psc.Site.Controllers.BusinessController
    {
        var identity = new ClaimsIdentity("test");
        identity.AddClaim(new Claim("sub", user.Subject));
        var c = controller<T>(scope, new ClaimsPrincipal(identity));
        if (device != null) c.Request.Headers["X-Device-Id"] = device.ToString();
        await c.BusinessService.InitializeAsync(user.Id, null);
        return c;
    }

    /// <summary>
    /// Maria's certificate as Amplia recorded it (thumbprint and order number unique per certificate).
    /// </summary>
    protected static Certificate newCertificate(string orderNumber = null, string certificateType = "A1")
    {
        var id = Guid.NewGuid();
        return new()
        {
            Id = id, ManagedCertificateId = Guid.NewGuid(), SubjectName = "Maria", SubjectIdentifier = "52998224725",
            CertificateType = certificateType, CertificateAuthority = "CA", Thumbprint = id.ToString("N"), SerialNumber = "1",
            OrderNumber = orderNumber ?? "ORD-" + id.ToString("N")[..6],
            ValidityStartDate = DateTimeOffset.UtcNow.AddDays(-1), ValidityEndDate = DateTimeOffset.UtcNow.AddYears(1),
        };
    }

    protected async Task<T> addAsync<T>(T entity) where T : class
    {
        using var scope = host.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
        db.Add(entity);
        await db.SaveChangesAsync();
        return entity;
    }
}
