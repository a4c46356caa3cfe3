using System.Security.Claims;
using Melsano.Psc.Site.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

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

    public async Task InitializeAsync()
    {
        host = Melsano.Psc.Site.Program.CreateHostBuilder(new[]
        {
            "--General:DatabaseProvider=Postgres", "--Oidc:Enabled=false", "--General:SiteUrl=https://psc.example.com/",
            "--PkiSuite:SdkLicense=" + Convert.ToBase64String("no licence"u8.ToArray()),
            $"--ConnectionStrings:DefaultConnection=Host=127.0.0.1;Port={Environment.GetEnvironmentVariable("PSC_TEST_PGPORT") ?? "5432"};Username=postgres;Database={database}",
            "--BlobStorage:Type=FileSystem", $"--BlobStorage:Path={Directory.CreateTempSubdirectory("psc").FullName}",
            "--Logging:LogLevel:Default=Warning",
        }).ConfigureServices(ConfigureOutsideServices).Build();
        using var scope = host.Services.CreateScope();
        await scope.ServiceProvider.GetRequiredService<AppDbContext>().Database.MigrateAsync();
    }

    public async Task DisposeAsync()
    {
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
}
