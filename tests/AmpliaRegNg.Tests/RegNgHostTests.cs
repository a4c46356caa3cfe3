using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace AmpliaRegNg.Tests;

/// <summary>
/// The site's jobs behind the licence check, through the site's own Startup registrations on PostgreSQL.
/// </summary>
public class RegNgHostTests : IAsyncLifetime
{
    IHost host = null!;
    Melsano.Spa.Engine.EngineStartupException stop = null!;

    public async Task InitializeAsync() => (host, stop) = await RegNgSite.StartAsync();

    public async Task DisposeAsync()
    {
        using (var scope = host.Services.CreateScope())
            await scope.ServiceProvider.GetRequiredService<AppDbContext>().Database.EnsureDeletedAsync();
        host.Dispose();
    }

    [Fact]
    public async Task Start_MigratesThenStopsAtTheSdkLicence_AndEveryControllerResolves()
    {
        Assert.Contains("PkiSuite:SdkLicense", stop.Message);
        using var scope = host.Services.CreateScope();
        Assert.Empty(await scope.ServiceProvider.GetRequiredService<AppDbContext>().Database.GetPendingMigrationsAsync());
        var controllers = typeof(AppDbContext).Assembly.GetTypes().Where(t => typeof(ControllerBase).IsAssignableFrom(t) && !t.IsAbstract).ToList();
        Assert.NotEmpty(controllers);
        var unresolved = new List<string>();
        foreach (var type in controllers)
            try { ActivatorUtilities.CreateInstance(scope.ServiceProvider, type); }
            catch (InvalidOperationException e) { unresolved.Add(e.Message); }
        Assert.True(unresolved.Count == 0, string.Join("\n", unresolved));
    }
}
