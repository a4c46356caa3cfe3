using System.Security.Claims;
using iTextSharp.text.pdf;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Xunit;

namespace Signer.Tests;

/// <summary>
/// Jobs behind the licence check: the site is started as Program builds it (SignerSite) on its own
/// database; an organization and Ana, its member in the given role, act through the controllers,
/// services, jobs and commands of the site's container.
/// </summary>
[Collection(SignerSite.Collection)]
public abstract class SignerHostTests : IAsyncLifetime
{
    protected IHost host = null!;
    protected Subscription org = null!;
    protected User ana = null!;

    protected virtual string[] Settings => [];

    public async Task InitializeAsync()
    {
        host = (await SignerSite.StartAsync(["--General:ProcessBackgroundJobs=false", .. Settings])).host;
        org = await addAsync(new Subscription { Id = Guid.NewGuid(), Name = "Org", CreationDate = DateTimeOffset.Now, UpdateDate = DateTimeOffset.Now });
        ana = await addAsync(new User { Id = Guid.NewGuid(), Name = "Ana", Subject = "sub-ana", EmailAddress = "ana@example.com" });
    }

    public Task DisposeAsync() => SignerSite.StopAsync(host);

    protected async Task<T> addAsync<T>(T entity) where T : class
    {
        using var scope = host.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
        db.Add(entity);
        await db.SaveChangesAsync();
        return entity;
    }

    /// <summary>
    /// As the engine's authentication and action filter do: the request names the organization, Ana and
    /// her role there ride on the request, and the business service acts for her.
    /// </summary>
    protected T controller<T>(IServiceScope scope, params Roles[] roles) where T : ControllerBase
    {
        var user = new ClaimsPrincipal(new ClaimsIdentity("test"));
        user.SetAgentId(ana.Id);
        foreach (var role in roles.DefaultIfEmpty(Roles.Administrator)) user.SetRole(org.Id, role);
        var context = new DefaultHttpContext { RequestServices = scope.ServiceProvider, User = user };
        var specifier = new SubscriptionSpecifier(org.Id);
        context.SetRequestSubscription(specifier);
        var agent = scope.ServiceProvider.GetRequiredService<AppDbContext>().Find<Agent>(ana.Id)!;
        // Synchronous, so that the request set on the accessor below stays with the caller.
        scope.ServiceProvider.GetRequiredService<BusinessService>().InitializeAsync(agent, specifier).Wait();
        context.SetAgent(agent);
        scope.ServiceProvider.GetRequiredService<IHttpContextAccessor>().HttpContext = context;
        var c = ActivatorUtilities.CreateInstance<T>(scope.ServiceProvider);
        c.ControllerContext = new ControllerContext { HttpContext = context };
        return c;
    }

    /// <summary>A one-page PDF to upload as a document.</summary>
    protected internal static byte[] pdf()
    {
        var output = new MemoryStream();
        var document = new iTextSharp.text.Document();
        PdfWriter.GetInstance(document, output);
        document.Open();
        document.Add(new iTextSharp.text.Paragraph("Contract"));
        document.Close();
        return output.ToArray();
    }
}
