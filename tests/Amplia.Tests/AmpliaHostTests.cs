using System.Security.Claims;
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Api.Orders;
using Melsano.Amplia.Api.Templates;
using Melsano.Amplia.Site.Controllers;
using Melsano.Amplia.Site.Business;
using Melsano.Amplia.Site.Entities;
using Melsano.Amplia.Site.KeyStores;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Amplia.Tests;

/// <summary>
/// Jobs behind the licence check: the site is started as Program builds it (AmpliaSite) on its own
/// database, with the Database key store on; a subscription and Ana, its member in the given role,
/// act through the controllers, services, jobs and commands of the site's container.
/// </summary>
public abstract class AmpliaHostTests : IAsyncLifetime
{
    protected IHost host = null!;
    protected Subscription subscription = null!;
    protected User ana = null!;

    protected virtual string[] Settings => [];

    /// <summary>Whether the site is served whole (AmpliaSite.ServeAsync), for clients that call it over HTTP.</summary>
    protected virtual bool Served => false;

    public async Task InitializeAsync()
    {
        string[] settings = [
            "--General:EncryptionKey=000102030405060708090a0b0c0d0e0f101112131415161718191a1b1c1d1e1f",
            "--Amplia:DatabaseKeyStoreEnabled=true", "--Amplia:DefaultKeyStore=Database", "--General:SiteUrl=https://amplia.example.com/",
            .. Settings];
        host = Served ? await AmpliaSite.ServeAsync(settings) : (await AmpliaSite.StartAsync(settings)).host;
        subscription = await addAsync(new Subscription { Id = Guid.NewGuid(), Name = "Tests" });
        ana = await addAsync(new User { Id = Guid.NewGuid(), Name = "Ana", Subject = "sub-ana", EmailAddress = "ana@example.com" });
    }

    public async Task DisposeAsync()
    {
        using (var scope = host.Services.CreateScope())
            await scope.ServiceProvider.GetRequiredService<AppDbContext>().Database.EnsureDeletedAsync();
        if (Served) await host.StopAsync();
        host.Dispose();
    }

    /// <summary>
    /// As the engine's authentication and action filter do: the request names the subscription, the
    /// agent and its role there ride on the request, and the business service acts for the agent.
    /// </summary>
    protected T controller<T>(IServiceScope scope, Roles? role = Roles.Admin, RootRoles? rootRole = null) where T : ControllerBase
        => (T)controller(typeof(T), scope, role, rootRole);

    protected ControllerBase controller(Type type, IServiceScope scope, Roles? role = Roles.Admin, RootRoles? rootRole = null)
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
        var c = (ControllerBase)ActivatorUtilities.CreateInstance(scope.ServiceProvider, type);
        c.ControllerContext = new ControllerContext { HttpContext = context };
        return c;
    }

    /// <summary>
    /// An RSA key made in the Database key store's root and recorded as the site records it (the
    /// site's own key creation ends at the licence, when it signs the key's CSR).
    /// </summary>
    protected async Task<SigningKey> seedKeyAsync(string name)
    {
        using var scope = host.Services.CreateScope();
        var repository = scope.ServiceProvider.GetRequiredService<EntitiesRepository>();
        var store = scope.ServiceProvider.GetRequiredService<IKeyStoreProvider>().GetKeyStore("Database");
        var id = Guid.NewGuid();
        using var csp = await store.ConnectRootAsync();
        var key = new SigningKey { Id = id, SubscriptionId = subscription.Id, Name = name, Partition = await repository.GetOrCreateRootPartitionAsync("Database"), Type = KeyTypes.RSA, Size = 2048 };
        key.SetKeyStoreParameters(await csp.CreateRSAKeyAsync(id.ToString(), 2048));
        repository.AddEntity(key);
        await repository.SaveChangesAsync();
        return key;
    }

    /// <summary>
    /// An active CA of the subscription as the site records it (its certificate is made only behind the licence).
    /// </summary>
    protected async Task<CA> seedCAAsync(string name, CertificateKinds kind = CertificateKinds.PublicKey)
    {
        var key = await seedKeyAsync(name + "-key");
        return await addAsync(new CA
        {
            Id = Guid.NewGuid(), Name = name, KeyId = key.Id, SubjectName = $"CN={name}", Kind = kind, ContentDigest = "", IsActive = true,
            CrlIssuePeriod = TimeSpan.FromHours(1), CrlIssueValidity = TimeSpan.FromDays(1),
        });
    }

    /// <summary>A PKI Brazil order on a template and an active CA of the subscription, made through the site's controllers.</summary>
    protected async Task<OrderModel2<PkiBrazilCertificateParameters>> orderAsync(IServiceScope scope)
    {
        var ca = await seedCAAsync("Issuing");
        // The CA's certificate, as the CA's creation stores it (its content is read only through the PKI SDK).
        await scope.ServiceProvider.GetRequiredService<Melsano.Amplia.Site.Services.ICACertificateStore>().PutAsync(ca.Id, [0x30, 0x00]);
        var template = await controller<TemplatesController>(scope).Create(new CreateTemplateRequest { Name = "Persons", Kind = CertificateKinds.PublicKey, Format = CertificateFormats.PkiBrazil });
        return await controller<PkiBrazilOrdersController>(scope).Create(new CreateOrderRequest2<PkiBrazilCertificateParameters>
        {
            CAId = ca.Id, TemplateId = template.Id, Validity = TimeSpan.FromDays(365),
            Parameters = new PkiBrazilCertificateParameters { Name = "Ana Souza", Cpf = "529.982.247-25", EmailAddress = "ana@example.com" },
        });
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
