using System.Security.Claims;
using System.Security.Cryptography;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Authentication;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Business;
using Melsano.TelreTo.Site.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Xunit;

namespace TelreTo.Tests;

/// <summary>
/// Jobs behind the licence check: the site is served as Program builds it (TelreToSite.ServeAsync) on
/// its own database, with a PKI SDK licence setting that is no licence (the site's start, AppInit
/// included, runs; each use of the PKI SDK refuses); a subscription and Ana, its member in the given role, act through the controllers,
/// services and jobs of the site's container.
/// </summary>
public abstract class TelreToHostTests : IAsyncLifetime
{
    protected IHost host = null!;
    protected string database = null!;
    protected Subscription subscription = null!;
    protected User ana = null!;

    protected virtual string[] Settings => [];

    public async Task InitializeAsync()
    {
        (host, database) = await TelreToSite.ServeAsync(Settings);
        subscription = await addAsync(new Subscription { Id = Guid.NewGuid(), Name = "Tests" });
        ana = await addAsync(new User { Id = Guid.NewGuid(), Name = "Ana", Subject = "sub-ana", EmailAddress = "ana@example.com" });
    }

    public async Task DisposeAsync()
    {
        await host.StopAsync();
        host.Dispose();
        await TelreToSite.DropAsync(database);
    }

    /// <summary>
    /// As the engine's authentication and action filter do: the request names the subscription, the
    /// agent and its role there ride on the request, and the business service acts for the agent.
    /// </summary>
    protected T controller<T>(IServiceScope scope, Roles? role = Roles.Admin, RootRoles? rootRole = null) where T : ControllerBase
    {
        var user = new ClaimsPrincipal(new ClaimsIdentity("test"));
        user.SetAgentId(ana.Id);
        if (role != null) user.SetRole(subscription.Id, role.Value);
        if (rootRole != null) user.SetRootRole(rootRole.Value);
        var context = new DefaultHttpContext { RequestServices = scope.ServiceProvider, User = user };
        var specifier = new SubscriptionSpecifier(subscription.Id);
        context.SetRequestSubscription(specifier);
        var business = scope.ServiceProvider.GetRequiredService<BusinessService>();
        // Synchronous, so that the request set on the accessor below stays with the caller.
        var agent = scope.ServiceProvider.GetRequiredService<AppDbContext>().Find<Agent>(ana.Id)!;
        business.InitializeAsync(agent, specifier).Wait();
        context.SetAgent(agent);
        scope.ServiceProvider.GetRequiredService<IHttpContextAccessor>().HttpContext = context;
        var c = ActivatorUtilities.CreateInstance<T>(scope.ServiceProvider);
        c.ControllerContext = new ControllerContext { HttpContext = context };
        return c;
    }

    /// <summary>
    /// An HTTP client of the served site calling with the API key of a new application of the subscription in
    /// the given role (and root roles), through the site's own authentication and permission policies.
    /// </summary>
    protected async Task<HttpClient> callerAsync(Roles role, RootRoles[]? rootRoles = null)
    {
        var app = new Application { Id = Guid.NewGuid(), Name = $"{role}{rootRoles?.Length}", SubscriptionId = subscription.Id, RootRoles = rootRoles ?? [] };
        app.AppSubscriptions.Add(new SubscriptionAccess { SubscriptionId = subscription.Id, Roles = [role] });
        var subKey = RandomNumberGenerator.GetBytes(16);
        var key = await addAsync(new ApplicationKey { Id = Guid.NewGuid(), Application = app, Hash = host.Services.GetRequiredService<IApiKeyHasher>().HashKey(subKey), Description = "tests", DateCreated = DateTimeOffset.Now, DateExpires = DateTimeOffset.Now.AddYears(1) });
        var client = host.GetTestServer().CreateClient();
        client.DefaultRequestHeaders.Add("X-Api-Key", new StructuredApiKey(key.Id, subKey, "tests").Encode());
        return client;
    }

    protected async Task<T> addAsync<T>(T entity) where T : class
    {
        using var scope = host.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
        db.Add(entity);
        await db.SaveChangesAsync();
        return entity;
    }

    protected async Task<TResult> dbAsync<TResult>(Func<AppDbContext, Task<TResult>> query)
    {
        using var scope = host.Services.CreateScope();
        return await query(scope.ServiceProvider.GetRequiredService<AppDbContext>());
    }
}
