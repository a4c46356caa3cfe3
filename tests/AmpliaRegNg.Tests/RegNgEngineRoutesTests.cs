/*
 * Runs the site with root authentication on and checks the engine's routes for root and key-signed
 * callers. The four facts cover role-based access, creating and approving a registration authority
 * through the API, and a presential order's agreement and validation flow. Root clients log in
 * through api/root-auth and send the returned token. Keyed clients send an application key and the
 * seeded authority's id. The order tests call OrdersController directly, each call in its own
 * scope whose HttpContext carries a general manager's role and agent.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Authorities;
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.AmpliaRegNg.Api.Subscriptions;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Controllers;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.TestHost;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace AmpliaRegNg.Tests;

/// <summary>
/// The served site with the engine's root login: the engine's routes by role, a registration authority created
/// over the API and approved, a presential order's agreement and an unlinked validation started again.
/// </summary>
[Collection(RegNgSite.Collection)]
public class RegNgEngineRoutesTests : IAsyncLifetime
{
    /// <summary>
    /// The plain password; only its PasswordHasher hash is given to the site, and rootAsync must
    /// post this same text.
    /// </summary>
    const string RootPassword = "root-pass-1";
    IHost host = null!;
    /// <summary>
    /// Set by InitializeAsync from the seeded Brazilian authorities and shared by every helper and
    /// fact.
    /// </summary>
    Guid raId, typeId;

    public async Task InitializeAsync()
    {
        // The hash is computed for a fresh User, so the site has to verify the root password
        // against a hash that is not tied to any stored user.
        host = await RegNgSite.ServeAsync("--General:RootAuthenticationEnabled=true",
            "--General:RootPasswordHash=" + new PasswordHasher<User>().HashPassword(new User(), RootPassword));
        using var scope = host.Services.CreateScope();
        (raId, typeId) = await RegNgSite.SeedBrazilAuthoritiesAsync(scope.ServiceProvider);
        // Stores a fixed image under Assets as pdf-background.png before any fact runs, so any
        // code that reads that asset finds it.
        await scope.ServiceProvider.GetRequiredService<BlobStorage>().PutAsync(BlobStorageFolders.Assets, "pdf-background.png",
            Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4//8/AAX+Av4N70a4AAAAAElFTkSuQmCC"));
    }

    public async Task DisposeAsync() => await RegNgSite.StopAsync(host);

    /// <summary>
    /// Every call logs in again and returns a new test client, so the RootToken header never piles
    /// up on a shared client.
    /// </summary>
    async Task<HttpClient> rootAsync()
    {
        // The login answer is read as loose JSON; result must be Success, and rootToken becomes
        // the Authorization value under the RootToken scheme.
        var login = await (await host.GetTestClient().PostAsJsonAsync("api/root-auth", new { rootPassword = RootPassword })).Content.ReadFromJsonAsync<System.Text.Json.JsonElement>();
        Assert.Equal("Success", login.GetProperty("result").GetString());
        var client = host.GetTestClient();
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("RootToken", login.GetProperty("rootToken").GetString());
        return client;
    }

    /// <summary>
    /// A new client per call keeps each role's X-Api-Key and X-Subscription headers from mixing
    /// with another role's, since both are added to DefaultRequestHeaders.
    /// </summary>
    async Task<HttpClient> keyedAsync(Roles role)
    {
        var client = host.GetTestClient();
        client.DefaultRequestHeaders.Add("X-Api-Key", await RegNgSite.ApplicationKeyAsync(host, raId, role));
        client.DefaultRequestHeaders.Add("X-Subscription", raId.ToString());
        return client;
    }

    [Fact]
    public async Task EngineRoutes_RootLoginRecordsItsUser_UsersAndInvitesAnswerTheCoordinator_NotAnAgent()
    {
        var root = await rootAsync();
        // The coordinator and the validation agent get separate keys for the same authority, so
        // any difference below comes from role alone.
        var (coordinator, agent) = (await keyedAsync(Roles.Coordinator), await keyedAsync(Roles.ValidationAgent));

        var events = await root.GetAsync("api/events");
        Assert.Equal(HttpStatusCode.OK, events.StatusCode);
        // Reading events confirms that the root login itself left a Root user registered entry.
        Assert.Contains("Root user registered", await events.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.OK, (await coordinator.GetAsync("api/users")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await agent.GetAsync("api/users")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await coordinator.GetAsync("api/invites")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await agent.GetAsync("api/invites")).StatusCode);
        // The installation's subscriptions and events are the root's; the engine's child integration no one's.
        Assert.Equal(HttpStatusCode.OK, (await root.GetAsync("api/subscriptions")).StatusCode);
        // A coordinator of the authority is refused both subscriptions and events, which answer
        // only the root.
        Assert.Equal(HttpStatusCode.Forbidden, (await coordinator.GetAsync("api/subscriptions")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await coordinator.GetAsync("api/events")).StatusCode);
        // Even the root gets 403 on the child integration's subscriptions.
        Assert.Equal(HttpStatusCode.Forbidden, (await root.GetAsync("api/child-integration/subscriptions")).StatusCode);
    }

    [Fact]
    public async Task RegistrationAuthority_CreatedOverTheApi_IsApprovedActive_ASecondApprovalIsRefused()
    {
        var root = await rootAsync();
        // Bia is saved straight into the database so her Id can be named as the new authority's
        // coordinator. Her Identifier matches the responsible person's CPF.
        var bia = new User { Id = Guid.NewGuid(), Name = "BIA", Subject = "sub-bia", EmailAddress = "bia@example.com", Identifier = "52998224725" };
        Guid caId;
        using (var scope = host.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            db.Add(bia);
            // SingleAsync throws unless the seed left exactly one registration authority; its
            // certification authority becomes the parent of the new one.
            caId = (await db.RegistrationAuthorities.SingleAsync()).CertificationAuthorityId;
            await db.SaveChangesAsync();
        }
        var contact = new Melsano.AmpliaRegNg.Api.Contact.ContactData { EmailAddress = "ar@example.com", Phone = "+5561955555555" };
        // The request fills every part the create call takes: contact, address, responsible
        // person, legal representative and coordinator.
        var created = await (await root.PostAsJsonAsync("api/registration-authorities", new Melsano.AmpliaRegNg.Api.Authorities.RegistrationAuthorities.RegistrationAuthorityCreateRequest
        {
            CertificationAuthorityId = caId, Cnpj = "11444777000161", Name = "[RA] Asa Sul", CorporateName = "Asa Sul Ltda", ProcessNumber = "42", Contact = contact,
            Address = new Melsano.AmpliaRegNg.Api.Addresses.AddressRequest { Country = "Brazil", ZipCode = "70000000", Street = "SQS 102", District = "Asa Sul", StateCode = "DF", City = "Brasilia", Number = "1" },
            Responsible = new Melsano.AmpliaRegNg.Api.People.PersonRequest { Name = "ANA", Identifier = "52998224725", BirthDate = new DateTime(1980, 1, 2), Contact = contact },
            LegalRepresentant = new() { Name = "ANA", Identifier = "52998224725", BirthDate = new DateTime(1980, 1, 2), Contact = contact, Responsability = "Socia", Identification = "1234567", IdentificationExpediter = "SSP", IdentificationFederativeUnit = "DF" },
            Coordinator = new() { UserId = bia.Id, Contact = contact },
        })).Content.ReadFromJsonAsync<AuthorityBaseResponse>();
        // A local function, so the same approval can be posted twice; created is read only when it
        // runs, after the creation has finished.
        Task<HttpResponseMessage> approve() => root.PostAsJsonAsync($"api/registration-authorities/{created!.Id}/action", new SubscriptionActionRequest { Type = SubscriptionActionTypes.ApproveAccreditation, Reason = "ok" });

        // CommonFailure is given as the assertion message, so a failed creation shows its cause.
        Assert.True(created!.Success, created.CommonFailure?.ToString());
        Assert.Equal(HttpStatusCode.OK, (await approve()).StatusCode);
        // The second approval of an authority that is already active gets 422.
        Assert.Equal(HttpStatusCode.UnprocessableEntity, (await approve()).StatusCode);
        using var check = host.Services.CreateScope();
        // A fresh scope reads the status from the database, not from anything tracked by the
        // scopes used earlier.
        Assert.Equal(SubscriptionStatus.Active, (await check.ServiceProvider.GetRequiredService<AppDbContext>().RegistrationAuthorities.SingleAsync(r => r.Id == created.Id)).Status);
        // The authorization reads the cached authority: active there too, without a restart.
        Assert.True(host.Services.GetRequiredService<Melsano.AmpliaRegNg.Site.Services.SubscriptionCache>().TryGet(created.Id!.Value, out var cached) && cached.Status == SubscriptionStatus.Active);
    }

    /// <summary>A presential order an electronic registration authority created, and its manager's controller scope.</summary>
    async Task<(string number, Func<IServiceScope> agent)> presentialOrderAsync()
    {
        // The order is created over HTTP by a key with the ElectronicRegistrationAuthority role,
        // for the seeded authority and type, with presential issue and one year of validity.
        var created = await (await keyedAsync(Roles.ElectronicRegistrationAuthority)).PostAsJsonAsync("api/brazil/orders", new OrderCreateRequest<BrazilOrderCreateParameters>
        {
            RegistrationAuthority = new AuthorityReference { Id = raId }, CertificateType = new CertificateTypeReference { Id = typeId },
            IssueType = IssueTypes.Presential, Validity = new PeriodModel { Years = 1 },
            Parameters = new BrazilOrderCreateParameters { Cpf = "12345678909", Name = "FULANO DE TAL", BirthDate = "1980-01-02" },
            Contact = new Melsano.AmpliaRegNg.Api.Contact.ContactData { EmailAddress = "fulano@example.com", Phone = "+5561955555555" },
        });
        Assert.Equal(HttpStatusCode.OK, created.StatusCode);
        // The manager has to exist in the database, because each agent scope sets this user as the
        // request's agent.
        var manager = new User { Id = Guid.NewGuid(), Name = "Manager", Subject = "sub-manager", EmailAddress = "manager@example.com", Identifier = "52998224725" };
        using (var scope = host.Services.CreateScope())
        {
            scope.ServiceProvider.GetRequiredService<AppDbContext>().Add(manager);
            await scope.ServiceProvider.GetRequiredService<AppDbContext>().SaveChangesAsync();
        }
        // Each call makes a new scope whose IHttpContextAccessor returns a hand-built request. The
        // caller disposes the scope, so every controller call below resolves its own scoped
        // services, as a separate request would.
        IServiceScope agent()
        {
            var scope = host.Services.CreateScope();
            var context = new Microsoft.AspNetCore.Http.DefaultHttpContext { RequestServices = scope.ServiceProvider, User = new(new System.Security.Claims.ClaimsIdentity("tests")) };
            // The role is set against the authority's id and the same id becomes the request's
            // subscription, so role checks and subscription lookups agree.
            Melsano.Spa.Engine.Authentication.ClaimsPrincipalExtensions.SetRole(context.User, raId, Roles.GeneralManager);
            Melsano.Spa.Engine.EngineHttpContextExtensions.SetRequestSubscription(context, new Melsano.Spa.Engine.SubscriptionSpecifier(raId));
            Melsano.Spa.Engine.EngineHttpContextExtensions.SetAgent(context, manager);
            scope.ServiceProvider.GetRequiredService<Microsoft.AspNetCore.Http.IHttpContextAccessor>().HttpContext = context;
            return scope;
        }
        // BusinessService is initialized for the manager and the authority once, before any
        // controller call.
        using (var scope = agent())
            await scope.ServiceProvider.GetRequiredService<Melsano.AmpliaRegNg.Site.Business.BusinessService>().InitializeAsync(manager, new Melsano.Spa.Engine.SubscriptionSpecifier(raId));
        return ((await created.Content.ReadFromJsonAsync<OrderCreateResponse>())!.Number, agent);
    }

    /// <summary>
    /// Builds the controller through ActivatorUtilities from the scope and gives it the accessor's
    /// HttpContext, so the controller sees the same request that scoped services see.
    /// </summary>
    static OrdersController orders(IServiceScope scope)
    {
        var controller = ActivatorUtilities.CreateInstance<OrdersController>(scope.ServiceProvider);
        controller.ControllerContext = new() { HttpContext = scope.ServiceProvider.GetRequiredService<Microsoft.AspNetCore.Http.IHttpContextAccessor>().HttpContext! };
        return controller;
    }

    [Fact]
    public async Task PresentialOrder_ItsAgreementPreviewGivesTheIssueKey_TheAcceptanceFollowsIt()
    {
        var (number, agent) = await presentialOrderAsync();
        // A null Failure means validation started, which the agreement steps below depend on.
        using (var scope = agent())
            Assert.Null((await orders(scope).StartValidation(number, new())).Failure);

        // Accepting before any preview fails with UnableToSignAgreement, so acceptance needs an
        // earlier GenerateAgreementPreview.
        using (var scope = agent())
            Assert.Equal(ErrorCodes.UnableToSignAgreement, (await Assert.ThrowsAsync<ApiException>(() => orders(scope).AcceptAgreement(number))).ErrorCode);
        // The preview must return a non-empty Url; after it, the same acceptance goes through.
        using (var scope = agent())
            Assert.False(string.IsNullOrEmpty((await orders(scope).GenerateAgreementPreview(number)).Url));
        using (var scope = agent())
            await orders(scope).AcceptAgreement(number);

        using var check = host.Services.CreateScope();
        var order = await check.ServiceProvider.GetRequiredService<AppDbContext>().Orders.SingleAsync(o => o.Number == number);
        Assert.Contains(OrderValidationSteps.AgreementSignature, order.CompletedValidationSteps);
        // Accepting records the AgreementSignature step and sets ProtectedIssueKey1.
        Assert.False(string.IsNullOrEmpty(order.ProtectedIssueKey1));
    }

    [Fact]
    public async Task PresentialOrder_AnUnlinkedValidation_IsStartedAgain()
    {
        var (number, agent) = await presentialOrderAsync();
        // Validation is started once before unlinking, so the second start below runs on an order
        // whose validation was unlinked.
        using (var scope = agent())
            Assert.Null((await orders(scope).StartValidation(number, new())).Failure);
        using (var scope = agent())
            await orders(scope).UnlinkValidation(number, new UnlinkAgentRequest { Reason = "holder left" });

        using (var scope = agent())
            Assert.Null((await orders(scope).StartValidation(number, new())).Failure);
        using var check = host.Services.CreateScope();
        // After the restart the stored order is back in InValidation.
        Assert.Equal(OrderStatus.InValidation, (await check.ServiceProvider.GetRequiredService<AppDbContext>().Orders.SingleAsync(o => o.Number == number)).Status);
    }
}
