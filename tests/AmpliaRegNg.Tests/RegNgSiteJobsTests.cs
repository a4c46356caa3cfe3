/*
 * Tests the site through its HTTP API with API keys and, where keys cannot reach, by calling
 * controllers and services from scopes that fake an authenticated agent or device. InitializeAsync
 * serves the host in-process with PEP, alerts and video identification enabled and email pointed
 * at a local SMTP receiver, then seeds one registration authority and certificate type; each test
 * adds its own keys, users and rows. The served host processes no background jobs, so tests run
 * the jobs they trigger from the container after the request. Where the PKI SDK is reached, the
 * test asserts its licence exception as the stopping point. DisposeAsync drops the database and
 * stops the host before closing the SMTP receiver.
 */
using System.Net;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Authorities;
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.AmpliaRegNg.Site;
using Melsano.AmpliaRegNg.Site.Classes;
using Microsoft.AspNetCore.DataProtection;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Microsoft.AspNetCore.TestHost;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using StandIns;

namespace AmpliaRegNg.Tests;

/// <summary>
/// The site's jobs through its controllers over HTTP and the Hangfire jobs they enqueue, run from the host's
/// container (the served host processes no background jobs): PEP import, outgoing webhooks, Paraguay orders,
/// alerts, devices.
/// </summary>
[Collection(RegNgSite.Collection)]
public class RegNgSiteJobsTests : IAsyncLifetime
{
    /// <summary>
    /// Receives the site's outgoing mail. Its port goes into the host's email settings, and the
    /// notify test reads its messages.
    /// </summary>
    readonly Commons.Tests.SmtpReceiver smtp = new();
    /// <summary>
    /// Replaced in ExpireStalledPsBioTcn…, which restarts the host with other settings.
    /// DisposeAsync stops whichever host is current at the end.
    /// </summary>
    IHost host = null!;
    HttpClient http = null!;
    /// <summary>
    /// The seeded authority and certificate type. sendAsync puts raId in the X-Subscription header
    /// of every API call.
    /// </summary>
    Guid raId, typeId;
    /// <summary>
    /// Web defaults (camelCase, case-insensitive names) plus enums read as strings. It is used for
    /// responses whose failure enums come back as names.
    /// </summary>
    static readonly System.Text.Json.JsonSerializerOptions json = new System.Text.Json.JsonSerializerOptions(System.Text.Json.JsonSerializerDefaults.Web) { Converters = { new System.Text.Json.Serialization.JsonStringEnumConverter() } };

    public async Task InitializeAsync()
    {
        // ServeAsync adds a licence setting that loads no licence and turns background job
        // processing off. Hangfire jobs the controllers enqueue therefore wait until a test runs
        // them.
        host = await RegNgSite.ServeAsync("--General:EnablePep=true", "--Alert:Enabled=true", "--VideoIdentification:Enabled=true", "--TelreTo:Endpoint=http://127.0.0.1:1/",
            "--Email:ServerHost=127.0.0.1", $"--Email:ServerPort={smtp.Port}", "--Email:EnableSsl=false", "--Email:SenderAddress=noreply@example.com");
        // The test client sends requests straight into the in-process TestServer, with no network
        // socket.
        http = host.GetTestClient();
        using var scope = host.Services.CreateScope();
        (raId, typeId) = await RegNgSite.SeedBrazilAuthoritiesAsync(scope.ServiceProvider);
    }

    public async Task DisposeAsync()
    {
        // StopAsync drops the database and then stops and disposes the host. The SMTP receiver is
        // closed after the host, so no late mail reaches a closed listener.
        await RegNgSite.StopAsync(host);
        smtp.Dispose();
    }

    async Task<HttpResponseMessage> sendAsync(string apiKey, HttpMethod method, string path, object? body = null)
    {
        // A null body sends no content, as the GET calls need; any other body is serialized as
        // JSON.
        var request = new HttpRequestMessage(method, path) { Content = body == null ? null : JsonContent.Create(body) };
        // Every call authenticates with the given API key and names the seeded authority as its
        // subscription. A key must therefore hold its role on raId to be authorized here.
        request.Headers.Add("X-Api-Key", apiKey);
        request.Headers.Add("X-Subscription", raId.ToString());
        return await http.SendAsync(request);
    }

    /// <summary>
    /// Posts a Brazil order with a fixed holder CPF, name and contact, asserts 200 and returns the
    /// number from the response. Only the issue type and holder type vary, and the holder type
    /// reference is sent only when an id is given.
    /// </summary>
    async Task<string> createBrazilOrderAsync(string key, IssueTypes issueType = IssueTypes.Presential, Guid? holderTypeId = null)
    {
        // The authority is named in the body as well as in the header, because API orders carry
        // the registration authority reference.
        var created = await sendAsync(key, HttpMethod.Post, "api/brazil/orders", new OrderCreateRequest<BrazilOrderCreateParameters>
        {
            RegistrationAuthority = new AuthorityReference { Id = raId },
            CertificateType = new CertificateTypeReference { Id = typeId }, IssueType = issueType, Validity = new PeriodModel { Years = 1 }, HolderType = holderTypeId == null ? null : new HolderTypeReference { Id = holderTypeId },
            Parameters = new BrazilOrderCreateParameters { Cpf = "12345678909", Name = "FULANO DE TAL", BirthDate = "1980-01-02" },
            Contact = new Melsano.AmpliaRegNg.Api.Contact.ContactData { EmailAddress = "fulano@example.com", Phone = "+5561955555555" },
        });
        Assert.Equal(HttpStatusCode.OK, created.StatusCode);
        return (await created.Content.ReadFromJsonAsync<OrderCreateResponse>())!.Number;
    }

    [Fact]
    public async Task PepImport_TheOwnerUploadsTheList_TheJobReplacesItAndTheCpfQueryFindsTheNames()
    {
        // Auditor on the authority plus the Owner root role: this key uploads the list and queries
        // it.
        var owner = await RegNgSite.ApplicationKeyAsync(host, raId, Roles.Auditor, RootRoles.Owner);
        var upload = Guid.NewGuid();
        // The upload is Latin-1 text with a "CPF;Nome_PEP" header and three rows. One row has no
        // CPF and one has a different CPF, so only one row matches the CPF queried later.
        using (var scope = host.Services.CreateScope())
            await scope.ServiceProvider.GetRequiredService<BlobStorage>().PutAsync(BlobStorageFolders.Uploads, upload.ToString(),
                System.Text.Encoding.Latin1.GetBytes("CPF;Nome_PEP\n123.456.789-09;Fulano de Tal\n;sem cpf\n987.654.321-00;Beltrano\n"));

        // The import request creates one PepImport row; the import job itself is run by hand
        // below, because the host processes no background jobs.
        var imported = await sendAsync(owner, HttpMethod.Post, "api/peps/import", new Melsano.AmpliaRegNg.Api.Pep.PepImportRequest { FileId = upload });
        Assert.Equal(HttpStatusCode.OK, imported.StatusCode);
        using (var scope = host.Services.CreateScope())
        {
            var import = await scope.ServiceProvider.GetRequiredService<AppDbContext>().Set<PepImport>().SingleAsync();
            // JobCancellationToken.Null gives the job a token that is never cancelled, so it runs
            // to completion.
            await scope.ServiceProvider.GetRequiredService<Melsano.AmpliaRegNg.Site.Jobs.IPepImportJob>().RunAsync(import.Id, Hangfire.JobCancellationToken.Null);
        }
        // The CPF is sent as bare digits while the file holds it punctuated, and the name comes
        // back upper-cased. The assertions show both normalizations happen in the import or the
        // query.
        var names = await sendAsync(owner, HttpMethod.Post, "api/peps/list-names-by-cpf", new Melsano.AmpliaRegNg.Api.Pep.ListPepNamesByCpfRequest { Cpf = "12345678909" });

        Assert.Equal(HttpStatusCode.OK, names.StatusCode);
        Assert.Equal(["FULANO DE TAL"], (await names.Content.ReadFromJsonAsync<Melsano.AmpliaRegNg.Api.Pep.ListPepNamesByCpfResponse>())!.Names);
        using var check = host.Services.CreateScope();
        // Read in a new scope: the single import ends with Completed status.
        Assert.Equal(PepImportStatus.Completed, (await check.ServiceProvider.GetRequiredService<AppDbContext>().Set<PepImport>().SingleAsync()).Status);
    }

    [Fact]
    public async Task PepHolder_APresentialOrderIsCreated_ARemoteSignedOneIsRefused()
    {
        // Key for the role that creates orders over the API.
        var sales = await RegNgSite.ApplicationKeyAsync(host, raId, Roles.ElectronicRegistrationAuthority);
        using (var scope = host.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            // A PEP row with the same CPF as both orders below.
            db.Add(new Pep { Id = Guid.NewGuid(), Cpf = "12345678909", Name = "FULANO DE TAL" });
            await db.SaveChangesAsync();
        }

        // A presential order for this holder is created normally; the helper already asserts 200.
        var presential = await createBrazilOrderAsync(sales);
        // The same holder with RemoteSigned issue is refused, and the response body names the
        // InvalidIssueType error code.
        var remote = await sendAsync(sales, HttpMethod.Post, "api/brazil/orders", new OrderCreateRequest<BrazilOrderCreateParameters>
        {
            RegistrationAuthority = new AuthorityReference { Id = raId },
            CertificateType = new CertificateTypeReference { Id = typeId }, IssueType = IssueTypes.RemoteSigned, Validity = new PeriodModel { Years = 1 },
            Parameters = new BrazilOrderCreateParameters { Cpf = "12345678909", Name = "FULANO DE TAL", BirthDate = "1980-01-02" },
            Contact = new Melsano.AmpliaRegNg.Api.Contact.ContactData { EmailAddress = "fulano@example.com", Phone = "+5561955555555" },
        });

        Assert.NotNull(presential);
        Assert.Contains(nameof(ErrorCodes.InvalidIssueType), await remote.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Suspects_TheOwnerReadsOne_AnAuditorOfTheAuthorityCannot()
    {
        // Both keys hold Auditor on the authority; only this one also holds the Owner root role.
        var owner = await RegNgSite.ApplicationKeyAsync(host, raId, Roles.Auditor, RootRoles.Owner);
        var auditor = await RegNgSite.ApplicationKeyAsync(host, raId, Roles.Auditor);
        var id = Guid.NewGuid();
        using (var scope = host.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            // The suspect row is written directly. Its blob id points at no stored blob, since
            // only reading the record is tested.
            db.Add(new Suspect { Id = id, CreationDate = DateTimeOffset.UtcNow, FaceBiometricsBlobId = Guid.NewGuid(), FaceBiometricsMimeType = "image/jpeg" });
            await db.SaveChangesAsync();
        }

        // Only the owner key reads the suspect, and the same-authority auditor gets 403. Access
        // therefore depends on the root role, not the authority role.
        Assert.Equal(HttpStatusCode.OK, (await sendAsync(owner, HttpMethod.Get, $"api/suspects/{id}")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await sendAsync(auditor, HttpMethod.Get, $"api/suspects/{id}")).StatusCode);
    }

    /// <summary>Answers each webhook call 200 and keeps its body.</summary>
    sealed class WebhookReceiver : StandInServer
    {
        /// <summary>
        /// Each request's body, in arrival order, decoded as text.
        /// </summary>
        public List<string> Bodies { get; } = new();
        /// <summary>
        /// Each request's Authorization header, or null when the request sent none.
        /// </summary>
        public List<string?> Authorizations { get; } = new();
        /// <summary>
        /// Answers 200 with an empty JSON object, so each sending job sees a successful delivery.
        /// </summary>
        protected override Answer Respond(HttpListenerRequest request, byte[] body)
        {
            Bodies.Add(Text(body));
            Authorizations.Add(request.Headers["Authorization"]);
            return Json(200, new Newtonsoft.Json.Linq.JObject());
        }
    }

    [Fact]
    public async Task Webhooks_TheSalesApplicationIsNotifiedOfItsOrdersDeclination()
    {
        // The receiver is disposed at the end of the test, closing its listener.
        using var receiver = new WebhookReceiver();
        var sales = await RegNgSite.ApplicationKeyAsync(host, raId, Roles.ElectronicRegistrationAuthority);
        var owner = await RegNgSite.ApplicationKeyAsync(host, raId, Roles.GeneralManager, RootRoles.Owner);
        Guid salesId;
        // The sales application is found by name, because ApplicationKeyAsync names each
        // application after its role.
        using (var scope = host.Services.CreateScope())
            salesId = (await scope.ServiceProvider.GetRequiredService<AppDbContext>().Set<Application>().SingleAsync(a => a.Name == nameof(Roles.ElectronicRegistrationAuthority))).Id;
        // The owner points the sales application's webhook at the receiver with Bearer
        // authentication and a secret, which the calls must then carry.
        var settings = await sendAsync(owner, HttpMethod.Put, $"api/applications/{salesId}/webhook-settings", new Melsano.AmpliaRegNg.Api.Webhooks.WebhookSettingsRequest { Enabled = true, Url = receiver.Url, Secret = "webhook-secret", AuthType = WebhookAuthenticationTypes.Bearer });
        Assert.Equal(HttpStatusCode.OK, settings.StatusCode);

        // The order is created with the sales key, so it belongs to the application whose webhook
        // was just set.
        var number = await createBrazilOrderAsync(sales);
        var declined = await sendAsync(owner, HttpMethod.Post, $"api/orders/{number}/declination", new OrderDeclinationRequest { Reason = OrderDeclineReasons.ExpiredDocuments, Description = "expired" });
        Assert.Equal(HttpStatusCode.OK, declined.StatusCode);

        // Every stored notification is sent by running the job directly, whatever created it. The
        // receiver may therefore see more than the declination.
        using (var scope = host.Services.CreateScope())
            foreach (var notification in await scope.ServiceProvider.GetRequiredService<AppDbContext>().WebhookNotifications.ToListAsync())
                await scope.ServiceProvider.GetRequiredService<Melsano.AmpliaRegNg.Site.Jobs.SendWebhookNotificationJob>().RunAsync(notification.Id, Hangfire.JobCancellationToken.Null);

        // At least one body names both the order number and the Declined status.
        Assert.Contains(receiver.Bodies, b => b.Contains(number) && b.Contains(nameof(OrderStatus.Declined)));
        // Assert.All would pass on an empty list, but the Contains above already requires at least
        // one call, so every call carried the bearer secret.
        Assert.All(receiver.Authorizations, a => Assert.Equal("Bearer webhook-secret", a));
        using var check = host.Services.CreateScope();
        // After the job runs, every stored notification is marked as notified.
        Assert.All(await check.ServiceProvider.GetRequiredService<AppDbContext>().WebhookNotifications.ToListAsync(), n => Assert.True(n.Notified));
    }

    /// <summary>The PS-Bio service's token and transaction cancellation, each answered 200.</summary>
    sealed class PsBioReceiver : StandInServer
    {
        /// <summary>
        /// The client-authentication call is answered with an access_token, and every other call,
        /// including cancellations, with an empty object. The base class keeps each call in Calls,
        /// and those entries start with the HTTP method.
        /// </summary>
        protected override Answer Respond(HttpListenerRequest request, byte[] body) =>
            Json(200, request.Url!.AbsolutePath.EndsWith("client-authentication") ? new Newtonsoft.Json.Linq.JObject { ["access_token"] = "psbio-token" } : new Newtonsoft.Json.Linq.JObject());
    }

    [Fact]
    public async Task ExpireStalledPsBioTcn_TheJobCancelsAStalledTransactionAtThePsBioServiceAndResetsTheOrder()
    {
        // Started before the restart, so its URL can be passed to the new host's settings.
        using var psBio = new PsBioReceiver();
        // The host from InitializeAsync is stopped and replaced, because the biometric collection
        // type, endpoint and credentials are given when the host is built. For the same reason
        // http, raId and typeId are reassigned to the new host.
        await RegNgSite.StopAsync(host);
        host = await RegNgSite.ServeAsync("--Order:BiometricCollectionType=NorletraPSBio", $"--NorletraPSBio:Endpoint={psBio.Url}", "--NorletraPSBio:Username=ar", "--NorletraPSBio:Password=secret");
        http = host.GetTestClient();
        using (var scope = host.Services.CreateScope())
            (raId, typeId) = await RegNgSite.SeedBrazilAuthoritiesAsync(scope.ServiceProvider);
        var sales = await RegNgSite.ApplicationKeyAsync(host, raId, Roles.ElectronicRegistrationAuthority);
        // Tuple elements are awaited left to right, so the stalled order is created first and the
        // recent one second.
        var (stalled, recent) = (await createBrazilOrderAsync(sales), await createBrazilOrderAsync(sales));
        using (var scope = host.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            // The stalled order's transaction is 31 days old and the recent one's is one day old,
            // so the job's age cut-off lies between them.
            foreach (var order in await db.BrazilOrders.ToListAsync())
                (order.NorletraPSBioTcn, order.NorletraPSBioDate) = order.Number == stalled ? ("TCN-OLD", DateTimeOffset.UtcNow.AddDays(-31)) : ("TCN-NEW", DateTimeOffset.UtcNow.AddDays(-1));
            await db.SaveChangesAsync();
        }

        // The job runs once from its own scope, as Hangfire would run it.
        using (var scope = host.Services.CreateScope())
            await scope.ServiceProvider.GetRequiredService<Melsano.AmpliaRegNg.Site.Jobs.IExpireStalledNorletraPSBioTcnJob>().RunAsync(Hangfire.JobCancellationToken.Null);

        // Exactly one DELETE reached the service, and it cancelled TCN-OLD; the recent transaction
        // was left alone.
        Assert.Equal(["DELETE /api/biometric-transactions/TCN-OLD/cancel-transaction"], psBio.Calls.Where(c => c.StartsWith("DELETE")));
        using var check = host.Services.CreateScope();
        var orders = await check.ServiceProvider.GetRequiredService<AppDbContext>().BrazilOrders.ToDictionaryAsync(o => o.Number, o => o.NorletraPSBioTcn);
        // The stalled order's transaction id is cleared, while the recent order keeps TCN-NEW.
        Assert.Equal((null, "TCN-NEW"), (orders[stalled], orders[recent]));
    }

    [Fact]
    public async Task ParaguayOrder_TheSalesApplicationCreatesItWithTheHoldersDocument()
    {
        Guid paraguayTypeId;
        using (var scope = host.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            // The single certification authority created by seeding.
            var ca = await db.Set<CertificationAuthority>().SingleAsync();
            // A Paraguay A3 certificate type on the same certification authority as the seeded
            // registration authority.
            var type = new ParaguayCertificateType { Id = Guid.NewGuid(), Name = "Firma Fisica A3", CertificationAuthority = ca, KeyMediaType = KeyMediaTypes.A3, ParaguayType = Melsano.Amplia.Api.CertificateFormatting.PkiParaguayCertificateTypes.FirmaFisica, CreationDate = DateTimeOffset.UtcNow, UpdateDate = DateTimeOffset.UtcNow, ValidityOptions = [new(1, 0, 0)] };
            db.Add(type);
            await db.SaveChangesAsync();
            paraguayTypeId = type.Id;
        }

        // Paraguay orders take a holder document number and document type instead of a CPF, name
        // and birth date.
        var created = await sendAsync(await RegNgSite.ApplicationKeyAsync(host, raId, Roles.ElectronicRegistrationAuthority), HttpMethod.Post, "api/paraguay/orders", new OrderCreateRequest<ParaguayOrderCreateParameters>
        {
            RegistrationAuthority = new AuthorityReference { Id = raId },
            CertificateType = new CertificateTypeReference { Id = paraguayTypeId }, IssueType = IssueTypes.Presential, Validity = new PeriodModel { Years = 1 },
            Parameters = new ParaguayOrderCreateParameters { HolderIdentification = "4567890", HolderIdentificationType = ParaguayDocumentTypes.Cedula },
            Contact = new Melsano.AmpliaRegNg.Api.Contact.ContactData { EmailAddress = "juan@example.com", Phone = "+595981555555" },
        });

        Assert.Equal(HttpStatusCode.OK, created.StatusCode);
        using var check = host.Services.CreateScope();
        // Holder is included so its identification can be read after the cast below.
        var order = await check.ServiceProvider.GetRequiredService<AppDbContext>().Set<ParaguayOrder>().Include(o => o.Holder).SingleAsync();
        Assert.Equal((await created.Content.ReadFromJsonAsync<OrderCreateResponse>())!.Number, order.Number);
        // The holder is stored as a ParaguayHolder that carries the document number that was sent.
        Assert.Equal("4567890", ((ParaguayHolder)order.Holder).Identification);
    }

    [Fact]
    public async Task Alerts_CountFlaggedOrders_UntilTheManagerUnflagsOne()
    {
        var manager = await RegNgSite.ApplicationKeyAsync(host, raId, Roles.GeneralManager);
        var number = await createBrazilOrderAsync(await RegNgSite.ApplicationKeyAsync(host, raId, Roles.ElectronicRegistrationAuthority));
        // The cache is resolved from the root container, so it is the same instance the alerts
        // endpoint reads.
        var cache = host.Services.GetRequiredService<AlertCache>();
        using (var scope = host.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            (await db.Orders.SingleAsync()).Alert = true;
            await db.SaveChangesAsync();
        }
        // Refreshes the cache first so the count reflects the database, then reads OrderCount from
        // GET api/alerts.
        async Task<int> countAsync()
        {
            await cache.RefreshAsync(default);
            return (await (await sendAsync(manager, HttpMethod.Get, "api/alerts")).Content.ReadFromJsonAsync<Melsano.AmpliaRegNg.Api.Alerts.AlertModel>())!.OrderCount;
        }

        // One flagged order is counted before the unflag.
        var flagged = await countAsync();
        var unflagged = await sendAsync(manager, HttpMethod.Post, $"api/orders/{number}/unflag-alert", new UnflagAlertRequest { Description = "checked" });

        Assert.Equal(1, flagged);
        Assert.Equal(HttpStatusCode.OK, unflagged.StatusCode);
        // After the unflag and another refresh, the count drops to 0.
        Assert.Equal(0, await countAsync());
    }

    /// <summary>An enabled registration agent of the authority at a service place, as a user.</summary>
    async Task<User> seedAgentAsync()
    {
        // One agent is seeded per test, because activeDeviceTokenAsync and the tests read the
        // agent with SingleAsync.
        var agentUser = new User { Id = Guid.NewGuid(), Name = "Ana", Subject = "sub-ana", EmailAddress = "ana@example.com" };
        using var scope = host.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
        // The only registration authority, with its Responsible loaded so the place can share that
        // person.
        var ra = await db.RegistrationAuthorities.Include(r => r.Responsible).SingleAsync();
        // The first ServicePlaceTypes and ServicePlaceAmbientTypes values are taken, so no
        // particular enum value is relied on.
        var place = new ServicePlace { Id = Guid.NewGuid(), Name = "[SP] Test", CorporateName = "Test", Responsible = ra.Responsible, EmailAddress = "sp@example.com", Phone = ra.Phone, Country = "Brazil", ZipCode = "70000000", Street = "S", AddressNumber = "1", District = "D", City = "Brasilia", StateCode = "DF", RegistrationAuthority = ra, Type = Enum.GetValues<ServicePlaceTypes>()[0], AmbientType = Enum.GetValues<ServicePlaceAmbientTypes>()[0], Status = SubscriptionStatus.Active, CreationDate = DateTimeOffset.UtcNow, UpdateDate = DateTimeOffset.UtcNow };
        // An enabled agent of the authority at this place. The returned user is what scopeOf signs
        // in as.
        db.AddRange(agentUser, place, new RegistrationAgent { Id = Guid.NewGuid(), User = agentUser, RegistrationAuthority = ra, ServicePlace = place, Status = RegistrationAgentStatus.Enabled, EmailAddress = "ana@example.com", Phone = "+5561955555555", CreationDate = DateTimeOffset.UtcNow, UpdateDate = DateTimeOffset.UtcNow });
        await db.SaveChangesAsync();
        return agentUser;
    }

    /// <summary>A scope whose request is the agent's on the registration authority, as the engine's authentication leaves it.</summary>
    IServiceScope scopeOf(Agent agent, Action<Microsoft.AspNetCore.Http.HttpContext>? more = null)
    {
        // Each call opens a new scope with its own context and AppDbContext; the caller disposes
        // it.
        var scope = host.Services.CreateScope();
        var context = new Microsoft.AspNetCore.Http.DefaultHttpContext { RequestServices = scope.ServiceProvider, User = new System.Security.Claims.ClaimsPrincipal(new System.Security.Claims.ClaimsIdentity("tests")) };
        // The loopback address and this user agent match the IpAddress and UserAgent recorded on
        // the devices these tests create.
        context.Connection.RemoteIpAddress = IPAddress.Loopback;
        context.Request.Headers.UserAgent = "tests-device/1.0";
        // Every scope holds Coordinator on the seeded authority, which is also the request's
        // subscription. The more callback can add roles or name another subscription.
        Melsano.Spa.Engine.Authentication.ClaimsPrincipalExtensions.SetRole(context.User, raId, Roles.Coordinator);
        Melsano.Spa.Engine.EngineHttpContextExtensions.SetRequestSubscription(context, new Melsano.Spa.Engine.SubscriptionSpecifier(raId));
        // The agent object is attached as given, unlike scopeOfAna in the orders tests, which
        // reloads it in the scope.
        Melsano.Spa.Engine.EngineHttpContextExtensions.SetAgent(context, agent);
        // The callback runs after the defaults and before the context is published. Claims,
        // headers, roles or subscription it sets are therefore seen by every service in the scope.
        more?.Invoke(context);
        scope.ServiceProvider.GetRequiredService<Microsoft.AspNetCore.Http.IHttpContextAccessor>().HttpContext = context;
        return scope;
    }

    /// <summary>The controller as MVC makes it for the scope's request.</summary>
    static T controller<T>(IServiceScope scope) where T : Microsoft.AspNetCore.Mvc.ControllerBase
    {
        // ActivatorUtilities fills constructor parameters from the scope's services.
        var controller = ActivatorUtilities.CreateInstance<T>(scope.ServiceProvider);
        // The controller's HttpContext is the scope's faked one, so User and request headers
        // inside actions are the ones scopeOf set.
        controller.ControllerContext = new Microsoft.AspNetCore.Mvc.ControllerContext { HttpContext = scope.ServiceProvider.GetRequiredService<Microsoft.AspNetCore.Http.IHttpContextAccessor>().HttpContext! };
        return controller;
    }

    /// <summary>An active device of the (single) agent, as approval leaves it, and the token device authentication hands out for it.</summary>
    async Task<string> activeDeviceTokenAsync()
    {
        using var scope = host.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
        // The single seeded agent, so seedAgentAsync must have run first.
        var agent = await db.RegistrationAgents.SingleAsync();
        // An active device bound to the agent's authority and place, with the same IP address and
        // user agent that scopeOf sets.
        var device = new Device { Id = Guid.NewGuid(), RegistrationAgentId = agent.Id, RegistrationAuthorityId = raId, ServicePlaceId = agent.ServicePlaceId, Alias = "tablet", CsrThumbprint = "csr", IpAddress = "127.0.0.1", UserAgent = "tests-device/1.0", Status = DeviceStatus.Active, CreationDate = DateTimeOffset.UtcNow, UpdateDate = DateTimeOffset.UtcNow };
        db.Devices.Add(device);
        await db.SaveChangesAsync();
        // The serialized DeviceToken is protected with the device authentication purpose. The site
        // can only unprotect it with that same purpose, and the token expires in one hour.
        return scope.ServiceProvider.GetRequiredService<IDataProtectionProvider>().CreateProtector(DataProtectionPurposes.DeviceAuthenticationTokenProtection)
            .Protect(new Melsano.AmpliaRegNg.Api.Devices.DeviceToken { DeviceId = device.Id, ExpiresOn = DateTimeOffset.UtcNow.AddHours(1) }.Serialize());
    }

    [Fact]
    public async Task Biometrics_TheAgentOnItsDeviceEnrollsFingers_VerifiesTheAskedOne_AnotherCaptureDoesNotMatch()
    {
        // The NorletraBioServer receiver is disposed at the end of the test.
        using var norletra = new NorletraBioServer();
        await seedAgentAsync();
        var deviceToken = await activeDeviceTokenAsync();
        // Key with the RAAgent role on the authority, used for the device calls.
        var agentKey = await RegNgSite.ApplicationKeyAsync(host, raId, Roles.RAAgent);
        // The service's endpoint as the setting gives it.
        host.Services.GetRequiredService<Microsoft.Extensions.Options.IOptions<Melsano.AmpliaRegNg.Site.Configuration.NorletraBioServiceConfig>>().Value.AgentBiometricsEndpoint = norletra.Url;
        // Every device call posts to the biometrics authentication route with the API key, the
        // subscription and the Device-Token header.
        async Task<HttpResponseMessage> onDeviceAsync(string route, object? body)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, $"api/biometrics-authentication/{route}") { Content = JsonContent.Create(body) };
            request.Headers.Add("X-Api-Key", agentKey);
            request.Headers.Add("X-Subscription", raId.ToString());
            request.Headers.Add("Device-Token", deviceToken);
            return await http.SendAsync(request);
        }
        // A capture whose data is the template byte followed by 1 and 2. Two captures with the
        // same template byte carry identical data.
        Melsano.AmpliaRegNg.Api.NorletraPSBio.BodyPartData finger(Melsano.AmpliaRegNg.Api.NorletraPSBio.BodyPartTypes part, byte template, Melsano.AmpliaRegNg.Api.NorletraPSBio.BodyPartStatus status = Melsano.AmpliaRegNg.Api.NorletraPSBio.BodyPartStatus.Success) => new() { BodyPart = part, Status = status, Data = [template, 1, 2] };
        var thumb = Melsano.AmpliaRegNg.Api.NorletraPSBio.BodyPartTypes.RightHandThumb;
        var index = Melsano.AmpliaRegNg.Api.NorletraPSBio.BodyPartTypes.RightHandIndex;

        // Enrolls the thumb with template 7 and the index finger with template 8, both marked
        // Enrolled.
        var enrolled = await onDeviceAsync("enroll", new Melsano.AmpliaRegNg.Api.RegistrationAgents.EnrollRegistrationAgentRequest { Biometrics = [finger(thumb, 7, Melsano.AmpliaRegNg.Api.NorletraPSBio.BodyPartStatus.Enrolled), finger(index, 8, Melsano.AmpliaRegNg.Api.NorletraPSBio.BodyPartStatus.Enrolled)] });
        Assert.Equal(HttpStatusCode.OK, enrolled.StatusCode);
        // The approval is set directly in the database between enrollment and verification.
        using (var scope = host.Services.CreateScope())
        {
            // The coordinator approves the enrollment.
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            (await db.RegistrationAgents.SingleAsync()).EnrollmentApproved = true;
            await db.SaveChangesAsync();
        }
        // Starts a verification, which says which finger to present, then completes it with the
        // capture the function builds for that finger, passing back the start's state.
        async Task<Melsano.AmpliaRegNg.Api.NorletraBioServices.NorletraBioServiceCompleteVerifyResponse> verifyAsync(Func<Melsano.AmpliaRegNg.Api.NorletraPSBio.BodyPartTypes, Melsano.AmpliaRegNg.Api.NorletraPSBio.BodyPartData> capture)
        {
            // The site writes its enums as their EnumMember names (Newtonsoft).
            async Task<T> read<T>(HttpResponseMessage response) => Newtonsoft.Json.JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync())!;
            // Start sends no body, and its response names the body part to capture.
            var start = await read<Melsano.AmpliaRegNg.Api.NorletraBioServices.NorletraBioServiceStartVerifyResponse>(await onDeviceAsync("start", null));
            return await read<Melsano.AmpliaRegNg.Api.NorletraBioServices.NorletraBioServiceCompleteVerifyResponse>(await onDeviceAsync("complete", new Melsano.AmpliaRegNg.Api.NorletraBioServices.NorletraBioServiceCompleteVerifyRequest { State = start.State, Biometric = capture(start.BodyPart) }));
        }

        // The thumb gets 7 and the index gets 8. Whichever finger start asks for, the capture
        // equals its enrollment, so a token comes back.
        var matched = await verifyAsync(part => finger(part, part == thumb ? (byte)7 : (byte)8));
        // Template 9 matches neither enrolled finger, so completion fails with BiometricMismatch.
        var other = await verifyAsync(part => finger(part, 9));

        Assert.NotNull(matched.Token);
        Assert.Null(matched.Failure);
        Assert.Equal(Melsano.AmpliaRegNg.Api.NorletraBioServices.NorletraBioServiceCompleteVerifyFailures.BiometricMismatch, other.Failure);
    }

    [Fact]
    public async Task CertificateAuthentication_TheAgentOnItsDeviceStartsWithItsCertificate_CompletionStopsAtTheSdkLicence()
    {
        var agentUser = await seedAgentAsync();
        // A 2048-bit RSA key for a self-signed certificate valid for one day.
        using var key = RSA.Create(2048);
        var certificate = new CertificateRequest("CN=ANA", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1).CreateSelfSigned(DateTimeOffset.UtcNow, DateTimeOffset.UtcNow.AddDays(1));
        // Uppercase hex of the SHA-256 of the certificate's DER bytes. The same string goes into
        // the agent's CertificateThumbprint and into the matching claim.
        var thumbprint = Convert.ToHexString(SHA256.HashData(certificate.RawData));
        using (var scope = host.Services.CreateScope())
        {
            // The agent's approved certificate.
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            // The certificate bytes are stored under a new blob id, and thumbprint and approval
            // are saved on the agent together.
            var agent = await db.RegistrationAgents.SingleAsync();
            agent.CertificateBlobId = Guid.NewGuid();
            agent.CertificateThumbprint = thumbprint;
            agent.CertificateApproved = true;
            await scope.ServiceProvider.GetRequiredService<BlobStorage>().PutAsync(BlobStorageFolders.RegistrationAgentsCertificates, agent.CertificateBlobId.Value.ToString(), certificate.RawData);
            await db.SaveChangesAsync();
        }
        // Created after the certificate is saved; the device belongs to the same single agent.
        var deviceToken = await activeDeviceTokenAsync();
        // Each call builds a new scope signed in as the agent, with a certificate-thumbprint claim
        // and the device token header.
        IServiceScope signedInWith(string certificateThumbprint) => scopeOf(agentUser, c =>
        {
            ((System.Security.Claims.ClaimsIdentity)c.User.Identity!).AddClaim(new(Melsano.AmpliaRegNg.Site.AppClaimsPrincipalExtensions.CertThumbClaim, certificateThumbprint));
            c.Request.Headers["Device-Token"] = deviceToken;
        });
        // A method group, so each call builds a controller for the scope passed to it.
        var authentication = controller<Melsano.AmpliaRegNg.Site.Controllers.CertificateAuthenticationController>;

        Melsano.AmpliaRegNg.Api.RegistrationAgents.StartRegistrationAgentCertificateAuthenticationResponse other, start;
        // Sixty-four zeros have the length of the agent's hex SHA-256 thumbprint but differ from
        // it, so Start fails with AgentCertificateNotMatch.
        using (var scope = signedInWith(new string('0', 64)))
            other = await authentication(scope).Start();
        // With the real thumbprint, Start succeeds and returns the state that Complete needs.
        using (var scope = signedInWith(thumbprint))
            start = await authentication(scope).Start();
        Assert.Equal(Melsano.AmpliaRegNg.Api.RegistrationAgents.StartRegistrationAgentCertificateAuthenticationFailures.AgentCertificateNotMatch, other.Failure);
        Assert.Null(start.Failure);

        // Completion reaches the PKI SDK, which holds no licence on this host, and throws
        // LicenseException. The challenge signature is 256 zero bytes, the length of a 2048-bit
        // RSA signature.
        using (var scope = signedInWith(thumbprint))
            await Assert.ThrowsAsync<Melsano.Pki.LicenseException>(() => authentication(scope).Complete(new() { State = start.State, ChallengeSignature = new byte[256] }));
    }

    [Fact]
    public async Task ApproveAllAgentsCommand_ApprovesTheOneBeingValidated_GrantingItsRoles()
    {
        var agentUser = await seedAgentAsync();
        using (var scope = host.Services.CreateScope())
        {
            // The single seeded agent is moved to Validating below, with its own roles set.
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            var agent = await db.RegistrationAgents.SingleAsync();
            // The agent is Validating with ValidationAgent among its roles, while its subscription
            // access holds only Auditor.
            agent.Status = RegistrationAgentStatus.Validating;
            agent.Roles = [Roles.ValidationAgent];
            var coordinator = new User { Id = Guid.NewGuid(), Name = "Coordinator", Subject = "sub-coord", EmailAddress = "coord@example.com" };
            // Adds a coordinator access on the authority, besides the agent's own Auditor access.
            db.AddRange(coordinator, new SubscriptionAccess { Agent = coordinator, SubscriptionId = raId, Roles = [Roles.Coordinator] },
                new SubscriptionAccess { AgentId = agentUser.Id, SubscriptionId = raId, Roles = [Roles.Auditor] });
            await db.SaveChangesAsync();
        }

        // The command asks for confirmation on the console; the operator answers yes.
        var console = Console.In;
        // The command asks for confirmation, so console input is replaced with a reader that
        // answers Y. The original reader is put back after the run.
        Console.SetIn(new StringReader("Y\n"));
        // The command runs through CommandManager with the root provider; an exit code of 0 means
        // it finished.
        var exit = await host.Services.GetRequiredService<Melsano.Spa.Engine.Commands.CommandManager>().RunAsync(host.Services, ["approve-all-registration-agents"]);
        Console.SetIn(console);

        Assert.Equal(0, exit);
        using var check = host.Services.CreateScope();
        var db2 = check.ServiceProvider.GetRequiredService<AppDbContext>();
        // The agent ends Enabled, and its subscription access now contains ValidationAgent.
        Assert.Equal(RegistrationAgentStatus.Enabled, (await db2.RegistrationAgents.SingleAsync()).Status);
        Assert.Contains(Roles.ValidationAgent, (await db2.Set<SubscriptionAccess>().SingleAsync(a => a.AgentId == agentUser.Id)).Roles);
    }

    [Fact]
    public async Task CertificateRenewalAlertJob_AlertsTheHolderOfACertificateNearItsEnd_OncePerPeriod()
    {
        var number = await createBrazilOrderAsync(await RegNgSite.ApplicationKeyAsync(host, raId, Roles.ElectronicRegistrationAuthority));
        using (var scope = host.Services.CreateScope())
        {
            // The only order is moved to Issued below.
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            var order = await db.Orders.SingleAsync();
            order.Status = OrderStatus.Issued;
            // Issued, with ten days of validity left.
            order.CertificateValidityEndDate = DateTimeOffset.UtcNow.AddDays(10);
            await db.SaveChangesAsync();
        }
        // Runs the job in a fresh scope, then counts this order's notifications through the same
        // scope.
        async Task<int> runAsync()
        {
            using var scope = host.Services.CreateScope();
            await scope.ServiceProvider.GetRequiredService<Melsano.AmpliaRegNg.Site.Jobs.CertificateRenewalAlertJob>().RunAsync(Hangfire.JobCancellationToken.Null);
            return await scope.ServiceProvider.GetRequiredService<AppDbContext>().Notifications.CountAsync(n => n.Order.Number == number);
        }

        // The count is 1 after the first run and still 1 after the second, so running again adds
        // no alert.
        Assert.Equal(1, await runAsync());
        Assert.Equal(1, await runAsync());
    }

    /// <summary>A holder type the certificate type allows, and the type allowing video identification.</summary>
    async Task<Guid> videoIdentificationHolderTypeAsync()
    {
        // A holder type with no required or optional documents.
        var holderType = new HolderType { Id = Guid.NewGuid(), Name = "Pessoa Fisica", Code = "PF", CreationDate = DateTimeOffset.UtcNow, UpdateDate = DateTimeOffset.UtcNow, RequiredDocumentTypes = [], OptionalDocumentTypes = [] };
        using var scope = host.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
        var type = await db.Set<CertificateType>().SingleAsync(t => t.Id == typeId);
        holderType.CertificationAuthorityId = type.CertificationAuthorityId;
        // Video identification is allowed on the seeded type, and AllowedHolderType links the new
        // holder type to it. Both changes are saved in one call.
        type.AllowVideoIdentification = true;
        db.Add(new AllowedHolderType { Id = Guid.NewGuid(), HolderType = holderType, CertificateTypeId = typeId });
        await db.SaveChangesAsync();
        return holderType.Id;
    }

    [Fact]
    public async Task VideoIdentification_AnOrderForItIsDeclinedByTheManager_APresentialOneIsNot()
    {
        var sales = await RegNgSite.ApplicationKeyAsync(host, raId, Roles.ElectronicRegistrationAuthority);
        var manager = await RegNgSite.ApplicationKeyAsync(host, raId, Roles.GeneralManager);
        // A video identification order needs the holder type that the helper links to the type.
        var video = await createBrazilOrderAsync(sales, IssueTypes.VideoIdentification, await videoIdentificationHolderTypeAsync());
        var presential = await createBrazilOrderAsync(sales);

        // Both requests use the video identification decline route with the same description.
        var declined = await sendAsync(manager, HttpMethod.Post, $"api/orders/{video}/video-identification/decline", new DeclineVideoIdentificationRequest { Description = "not the holder" });
        var refused = await sendAsync(manager, HttpMethod.Post, $"api/orders/{presential}/video-identification/decline", new DeclineVideoIdentificationRequest { Description = "not the holder" });

        Assert.Equal(HttpStatusCode.OK, declined.StatusCode);
        // Only the video order is declined. The presential one is refused with a non-200 status
        // and does not become Declined.
        Assert.NotEqual(HttpStatusCode.OK, refused.StatusCode);
        using var check = host.Services.CreateScope();
        var orders = check.ServiceProvider.GetRequiredService<AppDbContext>().Orders;
        Assert.Equal(OrderStatus.Declined, (await orders.SingleAsync(o => o.Number == video)).Status);
        Assert.NotEqual(OrderStatus.Declined, (await orders.SingleAsync(o => o.Number == presential)).Status);
    }

    [Fact]
    public async Task Notify_AVideoIdentificationOrdersHolderIsMailedItsLinkByTheJob()
    {
        var video = await createBrazilOrderAsync(await RegNgSite.ApplicationKeyAsync(host, raId, Roles.ElectronicRegistrationAuthority), IssueTypes.VideoIdentification, await videoIdentificationHolderTypeAsync());
        using (var scope = host.Services.CreateScope())
        {
            // Creating the order left one notification for it, and the notify job is run on that
            // notification by hand.
            var notification = await scope.ServiceProvider.GetRequiredService<AppDbContext>().Notifications.SingleAsync(n => n.Order.Number == video);
            await scope.ServiceProvider.GetRequiredService<Melsano.AmpliaRegNg.Site.Jobs.INotifyJob>().RunAsync(notification.Id, Hangfire.JobCancellationToken.Null);
        }

        // Exactly one mail reaches the SMTP receiver, addressed to the order's contact email.
        var mail = Assert.Single(smtp.Messages);
        Assert.Equal(["fulano@example.com"], mail.Recipients);
        // The raw SMTP data is parsed with MimeKit to reach the HTML body, which holds a
        // video-identification link with a state parameter.
        Assert.Contains("video-identification?state=", MimeKit.MimeMessage.Load(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(mail.Data))).HtmlBody);
    }

    [Fact]
    public async Task ConfirmationQueue_ListsTheOrdersWaitingTheCallersConfirmationOnly()
    {
        var manager = await RegNgSite.ApplicationKeyAsync(host, raId, Roles.GeneralManager);
        var sales = await RegNgSite.ApplicationKeyAsync(host, raId, Roles.ElectronicRegistrationAuthority);
        var mine = await createBrazilOrderAsync(sales);
        var pending = await createBrazilOrderAsync(sales);
        using (var scope = host.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            var managerId = (await db.Set<Application>().SingleAsync(a => a.Name == nameof(Roles.GeneralManager))).Id;
            foreach (var order in await db.Orders.ToListAsync())
            {
                // Both orders have the manager as confirmation agent, but only one is
                // PendingConfirmation. The queue therefore filters on status as well as on agent.
                order.Status = order.Number == mine ? OrderStatus.PendingConfirmation : OrderStatus.Pending;
                // The manager's application id, found by the name ApplicationKeyAsync gave it.
                order.ConfirmationAgentId = managerId;
            }
            await db.SaveChangesAsync();
        }

        // The queue response is read as text and searched for the two numbers.
        var queue = await (await sendAsync(manager, HttpMethod.Get, "api/orders/my-in-confirmation?limit=10")).Content.ReadAsStringAsync();

        Assert.Contains(mine, queue);
        Assert.DoesNotContain(pending, queue);
    }

    [Fact]
    public async Task OrderRules_NoUpdateInAnotherAgentsValidationOrConfirmationOrOnceClosed_CancelOnlyWhileOpen()
    {
        var manager = await RegNgSite.ApplicationKeyAsync(host, raId, Roles.GeneralManager);
        var sales = await RegNgSite.ApplicationKeyAsync(host, raId, Roles.ElectronicRegistrationAuthority);
        // One order is created per status, in this order, so numbers[i] receives statuses[i].
        var statuses = new[] { OrderStatus.InValidation, OrderStatus.InConfirmation, OrderStatus.Declined, OrderStatus.Pending };
        var numbers = new List<string>();
        foreach (var _ in statuses)
            numbers.Add(await createBrazilOrderAsync(sales));
        using (var scope = host.Services.CreateScope())
        {
            // Validation and confirmation taken by another agent (the sales application).
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            var otherId = (await db.Set<Application>().SingleAsync(a => a.Name == nameof(Roles.ElectronicRegistrationAuthority))).Id;
            foreach (var order in await db.Orders.ToListAsync())
            {
                // Each order gets its status through the index of its number in the creation list.
                order.Status = statuses[numbers.IndexOf(order.Number)];
                // The sales application holds validation and confirmation on every order, so the
                // manager is never their agent.
                order.ValidationAgentId = order.ConfirmationAgentId = otherId;
            }
            await db.SaveChangesAsync();
        }
        // Returns the response body text, so the error code can be searched for.
        async Task<string> declineAsync(string number) => await (await sendAsync(manager, HttpMethod.Post, $"api/orders/{number}/declination", new OrderDeclinationRequest { Reason = OrderDeclineReasons.ExpiredDocuments, Description = "expired" })).Content.ReadAsStringAsync();
        // Returns only the status code.
        async Task<HttpStatusCode> cancelAsync(string number) => (await sendAsync(manager, HttpMethod.Post, $"api/orders/{number}/cancellation", new OrderCancelRequest { Description = "holder gave up" })).StatusCode;

        // InValidation by another agent and InConfirmation by another agent each give their own
        // code, and the closed Declined order cannot be edited.
        Assert.Contains(nameof(ErrorCodes.OrderInValidationByAnotherAgent), await declineAsync(numbers[0]));
        Assert.Contains(nameof(ErrorCodes.OrderInConfirmationByAnotherAgent), await declineAsync(numbers[1]));
        Assert.Contains(nameof(ErrorCodes.OrderCannotBeEdited), await declineAsync(numbers[2]));
        // Cancelling the declined order is refused; the pending one is cancelled with 200 and ends
        // Canceled.
        Assert.NotEqual(HttpStatusCode.OK, await cancelAsync(numbers[2]));
        Assert.Equal(HttpStatusCode.OK, await cancelAsync(numbers[3]));
        using var check = host.Services.CreateScope();
        Assert.Equal(OrderStatus.Canceled, (await check.ServiceProvider.GetRequiredService<AppDbContext>().Orders.SingleAsync(o => o.Number == numbers[3])).Status);
    }

    [Fact]
    public async Task ServicePlaces_TheCoordinatorCreatesOneForItsAuthority_AnAuditorOrAnApplicationCannot()
    {
        var contact = new Melsano.AmpliaRegNg.Api.Contact.ContactData { EmailAddress = "sp@example.com", Phone = "+5561955555555" };
        var request = new Melsano.AmpliaRegNg.Api.ServicePlaces.ServicePlaceCreateRequest
        {
            RegistrationAuthorityId = raId, Type = ServicePlaceTypes.TechnicalInstallation, AmbientType = ServicePlaceAmbientTypes.Shared,
            Name = "Posto Asa Sul", CorporateName = "Posto Asa Sul Ltda", Contact = contact,
            Address = new Melsano.AmpliaRegNg.Api.Addresses.AddressRequest { Country = "Brazil", ZipCode = "70000000", Street = "SQS 102", District = "Asa Sul", StateCode = "DF", City = "Brasilia", Number = "1" },
            Responsible = new Melsano.AmpliaRegNg.Api.People.PersonRequest { Name = "ANA", Identifier = "52998224725", BirthDate = new DateTime(1980, 1, 2), Contact = contact },
        };

        // An Auditor key gets 403 on service place creation.
        var refused = await sendAsync(await RegNgSite.ApplicationKeyAsync(host, raId, Roles.Auditor), HttpMethod.Post, "api/service-places", request);
        // Only users create service places: an application holding the role is told so.
        var byApplication = await sendAsync(await RegNgSite.ApplicationKeyAsync(host, raId, Roles.Coordinator), HttpMethod.Post, "api/service-places", request);
        // The user who creates the place through the controller.
        var coordinator = new User { Id = Guid.NewGuid(), Name = "Coordinator", Subject = "sub-coord", EmailAddress = "coord@example.com" };
        using (var scope = host.Services.CreateScope())
        {
            scope.ServiceProvider.GetRequiredService<AppDbContext>().Add(coordinator);
            await scope.ServiceProvider.GetRequiredService<AppDbContext>().SaveChangesAsync();
        }
        using (var scope = scopeOf(coordinator))
        {
            // As the engine's middleware does for the request.
            await scope.ServiceProvider.GetRequiredService<Melsano.AmpliaRegNg.Site.Business.BusinessService>().InitializeAsync(coordinator, new Melsano.Spa.Engine.SubscriptionSpecifier(raId));
            // BusinessService is initialized for the coordinator user and the authority before the
            // action runs, and Create then records the place.
            await controller<Melsano.AmpliaRegNg.Site.Controllers.ServicePlacesController>(scope).Create(request);
        }

        Assert.Equal(HttpStatusCode.Forbidden, refused.StatusCode);
        Assert.Equal(HttpStatusCode.UnprocessableEntity, byApplication.StatusCode);
        using var check = host.Services.CreateScope();
        var place = await check.ServiceProvider.GetRequiredService<AppDbContext>().Set<ServicePlace>().SingleAsync();
        // The single place exists on the seeded authority with the requested name; neither refused
        // call left a row.
        Assert.Equal((raId, "Posto Asa Sul"), (place.RegistrationAuthorityId, place.Name));
    }

    [Fact]
    public async Task HolderTypes_TheCertificationAuthoritysCoordinatorCreatesAndRenamesOne_FoundByItsCode()
    {
        var coordinator = new User { Id = Guid.NewGuid(), Name = "Coordinator", Subject = "sub-coord", EmailAddress = "coord@example.com" };
        Guid caId;
        using (var scope = host.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            // The certification authority's id, read from the single registration authority.
            caId = (await db.RegistrationAuthorities.SingleAsync()).CertificationAuthorityId;
            db.Add(coordinator);
            await db.SaveChangesAsync();
        }
        // Adds Coordinator on the certification authority and makes it the request's subscription.
        // scopeOf's Coordinator on the registration authority stays on the principal as well.
        IServiceScope onTheCertificationAuthority() => scopeOf(coordinator, c =>
        {
            Melsano.Spa.Engine.Authentication.ClaimsPrincipalExtensions.SetRole(c.User, caId, Roles.Coordinator);
            Melsano.Spa.Engine.EngineHttpContextExtensions.SetRequestSubscription(c, new Melsano.Spa.Engine.SubscriptionSpecifier(caId));
        });
        // A method group, so each scope gets its own controller.
        var holderTypes = controller<Melsano.AmpliaRegNg.Site.Controllers.HolderTypesController>;

        Guid id;
        // Created with code PF and the identity card as its required document type.
        using (var scope = onTheCertificationAuthority())
            id = (await holderTypes(scope).Create(new() { Name = "Pessoa Fisica", Code = "PF", RequiredDocumentsTypes = [nameof(HolderFileTypes.IdentityCard)], OptionalDocumentsTypes = [] })).Id!.Value;
        // Renamed to an accented name in a new scope; the code stays PF.
        using (var scope = onTheCertificationAuthority())
            await holderTypes(scope).Update(id, new() { Name = "Pessoa Física", Code = "PF", RequiredDocumentsTypes = [nameof(HolderFileTypes.IdentityCard)], OptionalDocumentsTypes = [] });
        using (var scope = onTheCertificationAuthority())
        {
            // Found by code, with the id from creation and the new name.
            var found = await holderTypes(scope).GetByCode("PF");
            Assert.Equal((id, "Pessoa Física"), (found.Id, found.Name));
        }
    }

    [Fact]
    public async Task Devices_EnrollmentStopsAtTheCsrReader_TheCoordinatorRejectsAPendingOne_AuthenticationStopsAtTheSdkLicence()
    {
        var agentUser = await seedAgentAsync();
        var devices = controller<Melsano.AmpliaRegNg.Site.Controllers.DevicesController>;
        using var key = RSA.Create(2048);
        // A CSR on a fresh RSA key. Its DER bytes are sent Base64 encoded.
        var csr = new CertificateRequest("CN=tablet", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1).CreateSigningRequest();

        // Enrollment reads the CSR with the PKI SDK, whose PEM and Base64 markers are hidden strings: it stops there.
        using (var scope = scopeOf(agentUser))
            await Assert.ThrowsAsync<Melsano.Pki.InvalidCsrException>(() => devices(scope).Enroll(new Melsano.AmpliaRegNg.Api.Devices.DeviceEnrollRequest { Alias = "tablet", Csr = Convert.ToBase64String(csr) }));
        // The device as enrollment records it.
        var thumbprint = Convert.ToHexString(SHA256.HashData(csr));
        // The device is inserted Pending, with the uppercase hex SHA-256 of the CSR bytes as its
        // thumbprint.
        var deviceId = Guid.NewGuid();
        using (var scope = host.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            var agent = await db.RegistrationAgents.SingleAsync();
            db.Devices.Add(new Device { Id = deviceId, RegistrationAgentId = agent.Id, RegistrationAuthorityId = raId, ServicePlaceId = agent.ServicePlaceId, Alias = "tablet", CsrThumbprint = thumbprint, IpAddress = "127.0.0.1", UserAgent = "tests-device/1.0", Status = DeviceStatus.Pending, CreationDate = DateTimeOffset.UtcNow, UpdateDate = DateTimeOffset.UtcNow });
            await db.SaveChangesAsync();
        }
        // CompleteEnrollment finds the device by thumbprint; while it is Pending, the call reports
        // DeviceIsNotApproved.
        using (var scope = scopeOf(agentUser))
            Assert.Equal(Melsano.AmpliaRegNg.Api.Devices.DeviceCompleteEnrollmentFailures.DeviceIsNotApproved, (await devices(scope).CompleteEnrollment(new Melsano.AmpliaRegNg.Api.Devices.DeviceCompleteEnrollmentRequest { CsrThumbprint = thumbprint })).Failure);
        var coordinator = new User { Id = Guid.NewGuid(), Name = "Coordinator", Subject = "sub-coord", EmailAddress = "coord@example.com" };
        using (var scope = host.Services.CreateScope())
        {
            scope.ServiceProvider.GetRequiredService<AppDbContext>().Add(coordinator);
            await scope.ServiceProvider.GetRequiredService<AppDbContext>().SaveChangesAsync();
        }
        using (var scope = scopeOf(coordinator))
        {
            // A pending device is approved or rejected, not suspended; rejecting takes a reason.
            var suspend = await Assert.ThrowsAsync<ApiException>(() => devices(scope).CreateAction(deviceId, new Melsano.AmpliaRegNg.Api.Devices.DeviceActionRequest { Type = DeviceActionTypes.Suspend, Reason = "lost" }));
            var noReason = await Assert.ThrowsAsync<ApiException>(() => devices(scope).CreateAction(deviceId, new Melsano.AmpliaRegNg.Api.Devices.DeviceActionRequest { Type = DeviceActionTypes.Reject }));
            Assert.Equal(ErrorCodes.InvalidDeviceStatusTransition, suspend.ErrorCode);
            Assert.Equal(ErrorCodes.ReasonIsRequired, noReason.ErrorCode);
            // Rejection with a reason succeeds, and it moves the device out of Pending.
            await devices(scope).CreateAction(deviceId, new Melsano.AmpliaRegNg.Api.Devices.DeviceActionRequest { Type = DeviceActionTypes.Reject, Reason = "unknown tablet" });
        }
        using (var scope = scopeOf(agentUser))
        {
            // After the rejection, the same lookup reports DeviceIsRejected.
            var rejected = await devices(scope).CompleteEnrollment(new Melsano.AmpliaRegNg.Api.Devices.DeviceCompleteEnrollmentRequest { CsrThumbprint = thumbprint });
            Assert.Equal(Melsano.AmpliaRegNg.Api.Devices.DeviceCompleteEnrollmentFailures.DeviceIsRejected, rejected.Failure);

            // Authentication: the device signs the nonce with its certificate's key; reading the certificate needs the PKI SDK.
            var start = devices(scope).StartAuthentication();
            // A self-signed certificate on the same key that signed the CSR.
            var certificate = new CertificateRequest("CN=tablet", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1).CreateSelfSigned(DateTimeOffset.UtcNow, DateTimeOffset.UtcNow.AddDays(1));
            var refused = await Assert.ThrowsAnyAsync<Exception>(() => devices(scope).CompleteAuthentication(new Melsano.AmpliaRegNg.Api.Devices.DeviceCompleteAuthenticationRequest { State = start.State, Certificate = certificate.RawData, Signature = key.SignData(start.ToSignHash.Value, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1) }));
            // The licence failure arrives wrapped, as the inner exception of what
            // CompleteAuthentication throws.
            Assert.IsType<Melsano.Pki.LicenseException>(refused.InnerException);
        }
    }

    /// <summary>A service place of the authority, as its coordinator creates it.</summary>
    async Task<ServicePlace> seedServicePlaceAsync(AppDbContext db)
    {
        // The place is added to the caller's context without saving; the caller's SaveChangesAsync
        // writes it together with other rows.
        var ra = await db.RegistrationAuthorities.Include(r => r.Responsible).SingleAsync(r => r.Id == raId);
        var place = new ServicePlace { Id = Guid.NewGuid(), Name = "[SP] Test", CorporateName = "Test", Responsible = ra.Responsible, EmailAddress = "sp@example.com", Phone = ra.Phone, Country = "Brazil", ZipCode = "70000000", Street = "S", AddressNumber = "1", District = "D", City = "Brasilia", StateCode = "DF", RegistrationAuthority = ra, Type = Enum.GetValues<ServicePlaceTypes>()[0], AmbientType = Enum.GetValues<ServicePlaceAmbientTypes>()[0], Status = SubscriptionStatus.Active, CreationDate = DateTimeOffset.UtcNow, UpdateDate = DateTimeOffset.UtcNow };
        db.Add(place);
        // Returned so callers can use its id and its type values.
        return place;
    }

    /// <summary>
    /// A complete set of Brazil agent data, shared by the agent creation tests.
    /// </summary>
    static Melsano.AmpliaRegNg.Api.RegistrationAgents.BrazilRegistrationAgentParams brazilAgentData() => new()
    {
        Address = new Melsano.AmpliaRegNg.Api.Addresses.AddressRequest { Country = "Brazil", ZipCode = "70000000", Street = "SQS 102", District = "Asa Sul", StateCode = "DF", City = "Brasilia", Number = "1" },
        Identification = "1234567", IdentificationExpediter = "SSP", IdentificationFederativeUnit = "DF", MotherName = "MARIA", GraphoscopyEntityName = "Escola G",
        GraphoscopyConclusionDate = new DateTime(2020, 1, 2), TrainingEntityName = "Escola T", TrainingConclusionDate = new DateTime(2020, 2, 3), TrainingType = TrainingType.Presential,
        EducationLevel = EducationLevels.Superior, EducationalInstitution = "UnB", EducationConclusionYear = 2005, WorkCardNumber = "123", WorkCardSeries = "45",
    };

    /// <summary>A validation agent's request for the user at the service place.</summary>
    static Melsano.AmpliaRegNg.Api.RegistrationAgents.CreateRegistrationAgentRequest agentRequest(Guid placeId, Guid userId, Melsano.AmpliaRegNg.Api.RegistrationAgents.BrazilRegistrationAgentParams? brazil) => new()
    {
        ServicePlaceId = placeId, IsValidationAgent = true, AllowPresentialIssue = true, BrazilParams = brazil!,
        UserContact = new() { UserId = userId, Contact = new() { EmailAddress = "bia@example.com", Phone = "+5561955555555" } },
    };

    [Fact]
    public async Task RegistrationAgents_TheCoordinatorCreatesAnAgentWithItsBrazilData_AnIncompleteRequestIsRefused()
    {
        var coordinator = new User { Id = Guid.NewGuid(), Name = "Coordinator", Subject = "sub-coord", EmailAddress = "coord@example.com" };
        var agentUser = new User { Id = Guid.NewGuid(), Name = "Bia", Subject = "sub-bia", EmailAddress = "bia@example.com" };
        ServicePlace place;
        using (var scope = host.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            // The place and both users are saved in a single call.
            place = await seedServicePlaceAsync(db);
            db.AddRange(coordinator, agentUser);
            await db.SaveChangesAsync();
        }
        var brazil = brazilAgentData();
        // Requests differ only in their Brazil data.
        Melsano.AmpliaRegNg.Api.RegistrationAgents.CreateRegistrationAgentRequest request(Melsano.AmpliaRegNg.Api.RegistrationAgents.BrazilRegistrationAgentParams? p) => agentRequest(place.Id, agentUser.Id, p);

        // Over HTTP, a Brazil agent's required fields are checked before the action (no mother's name here).
        var incomplete = await sendAsync(await RegNgSite.ApplicationKeyAsync(host, raId, Roles.Coordinator), HttpMethod.Post, $"api/registration-authorities/{raId}/registration-agents",
            request(new() { Address = brazil.Address, Identification = "1", IdentificationExpediter = "SSP", IdentificationFederativeUnit = "DF", GraphoscopyEntityName = "G", TrainingEntityName = "T", EducationalInstitution = "U", EducationConclusionYear = 2005, WorkCardNumber = "1", WorkCardSeries = "2" }));
        // The request is rejected with 400 before the action runs. The body is searched for
        // MotherName ignoring case, so either spelling of the field passes.
        Assert.Equal(HttpStatusCode.BadRequest, incomplete.StatusCode);
        Assert.Contains("MotherName", await incomplete.Content.ReadAsStringAsync(), StringComparison.OrdinalIgnoreCase);
        Melsano.AmpliaRegNg.Api.RegistrationAgents.CreateRegistrationAgentResponse created;
        // Calls the controller action directly as the coordinator, without MVC model binding. A
        // refusal therefore comes from the action as ModelValidationException.
        async Task<Melsano.AmpliaRegNg.Api.RegistrationAgents.CreateRegistrationAgentResponse> createAsync(Melsano.AmpliaRegNg.Api.RegistrationAgents.BrazilRegistrationAgentParams? p)
        {
            using var scope = scopeOf(coordinator);
            return await controller<Melsano.AmpliaRegNg.Site.Controllers.RegistrationAuthoritiesController>(scope).CreateRegistrationAgent(raId, request(p));
        }
        // Without its Brazil data, or with a state that is no federative unit, the agent is refused.
        await Assert.ThrowsAsync<Melsano.Spa.Engine.ModelValidationException>(() => createAsync(null));
        // XX is no federative unit, and the other required Brazil fields are missing too.
        await Assert.ThrowsAsync<Melsano.Spa.Engine.ModelValidationException>(() => createAsync(new() { Address = new() { Country = "Brazil", StateCode = "XX", Street = "S", City = "C", Number = "1" } }));
        created = await createAsync(brazil);

        Assert.True(created.Success);
        using var check = host.Services.CreateScope();
        var agent = await check.ServiceProvider.GetRequiredService<AppDbContext>().RegistrationAgents.SingleAsync();
        // The created agent starts PendingValidation, linked to the requested user and place.
        Assert.Equal((created.Id, RegistrationAgentStatus.PendingValidation, agentUser.Id, place.Id), (agent.Id, agent.Status, agent.UserId, agent.ServicePlaceId));
        Assert.Equal(("MARIA", "DF", "70000000", "123", 2005), (agent.MotherName, agent.StateCode, agent.ZipCode, agent.WorkCardNumber, agent.EducationConclusionYear));
        // With IsValidationAgent set, the stored roles are exactly [AgentValidator].
        Assert.Equal([Roles.AgentValidator], agent.Roles);
    }

    [Fact]
    public async Task HolderDocuments_TheManagerAddsTheRequiredOne_ListsAndDownloadsIt_AnOrderWithoutItIsRefused()
    {
        var manager = await RegNgSite.ApplicationKeyAsync(host, raId, Roles.GeneralManager);
        // A holder type that requires one Identification document.
        var holderType = new HolderType { Id = Guid.NewGuid(), Name = "Pessoa Fisica", Code = "PF", CreationDate = DateTimeOffset.UtcNow, UpdateDate = DateTimeOffset.UtcNow, RequiredDocumentTypes = [nameof(HolderFileTypes.Identification)], OptionalDocumentTypes = [] };
        var upload = Guid.NewGuid();
        using (var scope = host.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            holderType.CertificationAuthorityId = (await db.Set<CertificateType>().SingleAsync(t => t.Id == typeId)).CertificationAuthorityId;
            // The holder type is saved together with its link to the seeded certificate type.
            db.Add(new AllowedHolderType { Id = Guid.NewGuid(), HolderType = holderType, CertificateTypeId = typeId });
            await db.SaveChangesAsync();
            // The upload blob holds the UTF-8 bytes of "RG frente", which the download must
            // return.
            await scope.ServiceProvider.GetRequiredService<BlobStorage>().PutAsync(BlobStorageFolders.Uploads, upload.ToString(), "RG frente"u8.ToArray());
        }
        var number = await createBrazilOrderAsync(await RegNgSite.ApplicationKeyAsync(host, raId, Roles.ElectronicRegistrationAuthority));
        // An update for this holder type that adds the given documents and deletes none.
        UpdateHolderDocumentsRequest update(params Melsano.AmpliaRegNg.Api.Holders.UploadHolderFileRequest[] added) => new() { HolderTypeId = holderType.Id, AddedDocuments = [.. added], DeletedDocuments = [] };

        // With no documents, the update is refused with 422 and DossierHolderDocsNotInformed.
        var missing = await sendAsync(manager, HttpMethod.Post, $"api/orders/{number}/holder/documents", update());
        var added = await sendAsync(manager, HttpMethod.Post, $"api/orders/{number}/holder/documents",
            update(new Melsano.AmpliaRegNg.Api.Holders.UploadHolderFileRequest { StorageId = upload, FileName = "rg.jpg", MimeType = "image/jpeg", Type = nameof(HolderFileTypes.Identification) }));
        // Listed documents come back with a Location for download.
        var listed = await (await sendAsync(manager, HttpMethod.Get, $"api/orders/{number}/holder/documents")).Content.ReadFromJsonAsync<List<Melsano.AmpliaRegNg.Api.Holders.HolderFileModel>>();

        Assert.Equal(HttpStatusCode.UnprocessableEntity, missing.StatusCode);
        Assert.Contains(nameof(ErrorCodes.DossierHolderDocsNotInformed), await missing.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.OK, added.StatusCode);
        var document = Assert.Single(listed!);
        Assert.Equal(("rg.jpg", nameof(HolderFileTypes.Identification)), (document.Name, document.Type));
        // The location is trimmed of its leading slash and resolved against the test client's base
        // address.
        var file = await http.GetAsync(document.Location.TrimStart('/'));
        Assert.Equal(HttpStatusCode.OK, file.StatusCode);
        Assert.Equal("RG frente", await file.Content.ReadAsStringAsync());
        using var check = host.Services.CreateScope();
        // Saving the documents also records the holder type on the order.
        Assert.Equal(holderType.Id, (await check.ServiceProvider.GetRequiredService<AppDbContext>().Orders.SingleAsync()).HolderTypeId);
    }

    [Fact]
    public async Task ValidationCheckup_OwnOrderIsFound_AnUnknownOneIsNot_AnotherAuthoritysOnlyWhereAllowed()
    {
        var manager = await RegNgSite.ApplicationKeyAsync(host, raId, Roles.GeneralManager);
        var sales = await RegNgSite.ApplicationKeyAsync(host, raId, Roles.ElectronicRegistrationAuthority);
        // Both orders start on the seeded authority.
        var own = await createBrazilOrderAsync(sales);
        var other = await createBrazilOrderAsync(sales);
        // The second order moved to another registration authority of the same certification authority.
        using (var scope = host.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            // Responsible and LegalRepresentant are loaded so the new authority can share them.
            var ra = await db.RegistrationAuthorities.Include(r => r.Responsible).Include(r => r.LegalRepresentant).SingleAsync();
            // A second registration authority under the same certification authority, with another
            // CNPJ.
            var otherRa = new RegistrationAuthority { Id = Guid.NewGuid(), Name = "[RA] Other", CorporateName = "Other", Cnpj = "11444777000161", LegalRepresentant = ra.LegalRepresentant, Responsible = ra.Responsible, EmailAddress = "other@example.com", Phone = ra.Phone, Country = "Brazil", ZipCode = "70000000", Street = "S", AddressNumber = "1", District = "D", City = "Brasilia", StateCode = "DF", ProcessNumber = "2", Status = SubscriptionStatus.Active, CreationDate = DateTimeOffset.UtcNow, UpdateDate = DateTimeOffset.UtcNow, CertificationAuthorityId = ra.CertificationAuthorityId };
            db.Add(otherRa);
            (await db.Orders.SingleAsync(o => o.Number == other)).RegistrationAuthorityId = otherRa.Id;
            await db.SaveChangesAsync();
        }
        // Failures come back as names, so the response is read with the string-enum options.
        async Task<ValidationCheckupResponse> checkupAsync(string number) => (await (await sendAsync(manager, HttpMethod.Get, $"api/orders/{number}/validation/checkup")).Content.ReadFromJsonAsync<ValidationCheckupResponse>(json))!;

        var found = await checkupAsync(own);
        // A number that matches no order.
        var unknown = await checkupAsync("999999");
        var elsewhere = await checkupAsync(other);

        // The own order has no failure and does not belong to another authority.
        Assert.Equal((own, (StartValidationFailures?)null, false), (found.OrderNumber, found.Failure, found.BelongsToOtherRegistrationAuthority));
        Assert.Equal(StartValidationFailures.OrderNotFound, unknown.Failure);
        // Validation across registration authorities is off unless Order:AllowValidationAcrossRegistrationAuthorities.
        Assert.Equal((StartValidationFailures?)StartValidationFailures.DenyValidationAcrossRegistrationAuthorities, elsewhere.Failure);
        // The other authority's order is recognized as such, but its name comes back null.
        Assert.True(elsewhere.BelongsToOtherRegistrationAuthority);
        Assert.Null(elsewhere.RegistrationAuthorityName);
    }

    [Fact]
    public async Task Users_TheCoordinatorFindsAUserByCpf_AnAuditorCannot()
    {
        using (var scope = host.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            db.Add(new User { Id = Guid.NewGuid(), Name = "Bia", Subject = "sub-bia", EmailAddress = "bia@example.com", Identifier = "52998224725" });
            await db.SaveChangesAsync();
        }

        var found = await sendAsync(await RegNgSite.ApplicationKeyAsync(host, raId, Roles.Coordinator), HttpMethod.Get, "api/v2/users?identifier=52998224725");
        var refused = await sendAsync(await RegNgSite.ApplicationKeyAsync(host, raId, Roles.Auditor), HttpMethod.Get, "api/v2/users?identifier=52998224725");

        Assert.Equal(HttpStatusCode.OK, found.StatusCode);
        var user = (await found.Content.ReadFromJsonAsync<Melsano.AmpliaRegNg.Api.Users.UserModel>())!;
        Assert.Equal(("Bia", "52998224725"), (user.Name, user.Identifier));
        Assert.Equal(HttpStatusCode.Forbidden, refused.StatusCode);
    }

    [Fact]
    public async Task Approval_TheAgentTakesAVideoIdentifiedOrderFromTheQueueStartsItAndAcceptsItsAgreement_ItsValidationSignaturesStopAtTheSdkLicence_ACreatedOneIsStartedDirectly()
    {
        var sales = await RegNgSite.ApplicationKeyAsync(host, raId, Roles.ElectronicRegistrationAuthority);
        var video = await createBrazilOrderAsync(sales, IssueTypes.VideoIdentification, await videoIdentificationHolderTypeAsync());
        var open = await createBrazilOrderAsync(sales);
        // The user who takes, starts and signs the validation, with a CPF identifier.
        var manager = new User { Id = Guid.NewGuid(), Name = "Manager", Subject = "sub-manager", EmailAddress = "manager@example.com", Identifier = "52998224725" };
        using (var scope = host.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            db.Add(manager);
            // Its video identification session ran; the completion puts it in the validation queue with its issue key.
            var order = await db.Orders.SingleAsync(o => o.Number == video);
            // The session id is set and saved before completion runs, so completion sees a
            // session.
            order.VideoIdentificationSessionId = Guid.NewGuid();
            await db.SaveChangesAsync();
            await scope.ServiceProvider.GetRequiredService<Melsano.AmpliaRegNg.Site.Business.OrderService>().CompleteVideoIdentificationAsync(order, null);
            // The dossier is built from an asset stored as pdf-background.png. It is stored before
            // any signature starts.
            await scope.ServiceProvider.GetRequiredService<BlobStorage>().PutAsync(BlobStorageFolders.Assets, "pdf-background.png",
                Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4//8/AAX+Av4N70a4AAAAAElFTkSuQmCC"));
        }
        using var key = RSA.Create(2048);
        // Self-signed certificate bytes offered as the agent's signing certificate.
        var certificate = new CertificateRequest("CN=Manager", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1).CreateSelfSigned(DateTimeOffset.UtcNow, DateTimeOffset.UtcNow.AddDays(1)).RawData;
        Melsano.AmpliaRegNg.Site.Controllers.OrdersController orders(IServiceScope scope) => controller<Melsano.AmpliaRegNg.Site.Controllers.OrdersController>(scope);
        // Each scope signs in as this user with GeneralManager on the authority, on top of
        // scopeOf's Coordinator.
        IServiceScope agent() => scopeOf(manager, c => Melsano.Spa.Engine.Authentication.ClaimsPrincipalExtensions.SetRole(c.User, raId, Roles.GeneralManager));
        async Task<Melsano.AmpliaRegNg.Api.Orders.StartValidationSignaturesResponse> signAsync(string number)
        {
            using var scope = agent();
            return await orders(scope).StartValidationSignatures(number, new() { AgentCertificate = certificate });
        }

        using (var scope = agent())
        {
            // BusinessService is initialized for the user and the authority before taking from the
            // queue.
            await scope.ServiceProvider.GetRequiredService<Melsano.AmpliaRegNg.Site.Business.BusinessService>().InitializeAsync(manager, new Melsano.Spa.Engine.SubscriptionSpecifier(raId));
            // The queue hands out the video order, the one completion placed there.
            Assert.Equal(video, (await orders(scope).StartValidationFromQueue()).OrderNumber);
        }
        // Starting validation of the taken order reports no failure.
        using (var scope = agent())
            Assert.Null((await orders(scope).StartValidation(video, new())).Failure);
        // The agreement is accepted, so the order can go on to its signatures.
        using (var scope = agent())
            await orders(scope).AcceptAgreement(video);
        // The open order's validation has not been started, so its signatures are refused with
        // OrderIsInWrongValidationStatus.
        var refused = await Assert.ThrowsAsync<ApiException>(() => signAsync(open));
        // The dossier is generated, then its signature starts by decoding the agent's certificate with the PKI SDK.
        var stopped = await Assert.ThrowsAnyAsync<Exception>(() => signAsync(video));

        Assert.Equal(ErrorCodes.OrderIsInWrongValidationStatus, refused.ErrorCode);
        // The licence exception may be thrown directly or wrapped one level down. The message
        // carries the full exception if neither holds.
        Assert.True(stopped is Melsano.Pki.LicenseException || stopped.InnerException is Melsano.Pki.LicenseException, stopped.ToString());
        // An order created without a started validation waits for it: its agent starts it directly.
        using (var scope = agent())
            Assert.Null((await orders(scope).StartValidation(open, new())).Failure);
    }

    [Fact]
    public async Task AgentIssuance_AnApprovedTokenOrderWhoseAgreementWasAccepted_IsPreparedForIssue_OneWithoutItIsRefused()
    {
        var sales = await RegNgSite.ApplicationKeyAsync(host, raId, Roles.ElectronicRegistrationAuthority);
        var (accepted, without) = (await createBrazilOrderAsync(sales), await createBrazilOrderAsync(sales));
        var manager = new User { Id = Guid.NewGuid(), Name = "Manager", Subject = "sub-manager", EmailAddress = "manager@example.com", Identifier = "52998224725" };
        using (var scope = host.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            // The user becomes validation agent of the first order, and the seeded type's key
            // media turns CryptoDevice.
            db.Add(manager);
            (await db.Set<BrazilCertificateType>().SingleAsync(t => t.Id == typeId)).KeyMediaType = KeyMediaTypes.CryptoDevice;
            var order = await db.Orders.SingleAsync(o => o.Number == accepted);
            (order.Status, order.ValidationAgentId) = (OrderStatus.PendingValidation, manager.Id);
            // Issue key 1 is set through the data protection provider on the order awaiting
            // validation.
            order.SetIssueKey1(scope.ServiceProvider.GetRequiredService<IDataProtectionProvider>(), "1234");
            (await db.Orders.SingleAsync(o => o.Number == without)).Status = OrderStatus.Approved;
            await db.SaveChangesAsync();
        }
        IServiceScope agent() => scopeOf(manager, c => Melsano.Spa.Engine.Authentication.ClaimsPrincipalExtensions.SetRole(c.User, raId, Roles.GeneralManager));
        Melsano.AmpliaRegNg.Site.Controllers.OrdersController orders(IServiceScope scope) => controller<Melsano.AmpliaRegNg.Site.Controllers.OrdersController>(scope);
        using (var scope = agent())
        {
            // BusinessService is initialized, then the agreement is accepted while the order is
            // PendingValidation.
            await scope.ServiceProvider.GetRequiredService<Melsano.AmpliaRegNg.Site.Business.BusinessService>().InitializeAsync(manager, new Melsano.Spa.Engine.SubscriptionSpecifier(raId));
            await orders(scope).AcceptAgreement(accepted);
        }
        using (var scope = host.Services.CreateScope())
        {
            // Its validation signatures (which stop at the PKI SDK licence here) would approve it.
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            (await db.Orders.SingleAsync(o => o.Number == accepted)).Status = OrderStatus.Approved;
            await db.SaveChangesAsync();
        }

        // The accepted order is prepared, and its response carries a non-empty state.
        using (var scope = agent())
            Assert.False(string.IsNullOrEmpty((await orders(scope).PrePrepareCertificateIssuingByAgent(accepted)).State));
        // The order that is Approved without an accepted agreement is refused with
        // RENEWAL_WITHOUT_AGREEMENT.
        using (var scope = agent())
            Assert.Equal(ErrorCodes.RENEWAL_WITHOUT_AGREEMENT, (await Assert.ThrowsAsync<ApiException>(() => orders(scope).PrePrepareCertificateIssuingByAgent(without))).ErrorCode);
    }

    [Fact]
    public async Task HolderIssuance_AnApprovedOrderIsPreparedWithItsIssueKeys_AWrongKeyIsRefused()
    {
        var number = await createBrazilOrderAsync(await RegNgSite.ApplicationKeyAsync(host, raId, Roles.ElectronicRegistrationAuthority));
        using (var scope = host.Services.CreateScope())
        {
            // As the approval leaves it: approved, with the issue keys its holder was sent.
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            var order = await db.Orders.SingleAsync(o => o.Number == number);
            var protector = scope.ServiceProvider.GetRequiredService<IDataProtectionProvider>();
            (order.Status, order.ApprovalDate) = (OrderStatus.Approved, DateTimeOffset.UtcNow);
            // Both issue keys are set through the data protection provider, and they are saved
            // with the approval.
            order.SetIssueKey1(protector, "1234");
            order.SetIssueKey2(protector, "5678");
            await db.SaveChangesAsync();
        }
        var manager = await RegNgSite.ApplicationKeyAsync(host, raId, Roles.GeneralManager);
        // Posts both keys to api/orders/v2/issue. Key 1 is always right; only key 2 varies.
        async Task<PrepareCertificateIssuingResponse2> prepareAsync(string issueKey2) =>
            (await (await sendAsync(manager, HttpMethod.Post, "api/orders/v2/issue", new PrepareCertificateIssuingRequest { OrderNumber = number, IssueKey1 = "1234", IssueKey2 = issueKey2 })).Content.ReadFromJsonAsync<PrepareCertificateIssuingResponse2>(json))!;

        // A wrong key 2 gives InvalidAuthenticationInfo; the right one gives a prepared state.
        var wrong = await prepareAsync("0000");
        var prepared = await prepareAsync("5678");

        Assert.Equal(PrepareCertificateIssuingFailures.InvalidAuthenticationInfo, wrong.Failure);
        Assert.Null(prepared.Failure);
        Assert.False(string.IsNullOrEmpty(prepared.State));
    }

    [Fact]
    public async Task Confirmation_TheAgentTakesTheNextOrderFromTheQueue_ItsConfirmationSignaturesStopAtTheSdkLicence()
    {
        var waiting = await createBrazilOrderAsync(await RegNgSite.ApplicationKeyAsync(host, raId, Roles.ElectronicRegistrationAuthority));
        var confirmer = new User { Id = Guid.NewGuid(), Name = "Confirmer", Subject = "sub-confirmer", EmailAddress = "confirmer@example.com", Identifier = "11144477735" };
        using (var scope = host.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            // The confirming user, with its own CPF identifier.
            db.Add(confirmer);
            // Validated, waiting in the confirmation queue, changed since its dossier was signed (so the dossier is generated again).
            var order = await db.Orders.SingleAsync(o => o.Number == waiting);
            (order.Status, order.HasChangesAfterDossierSignature) = (OrderStatus.WaitingConfirmation, true);
            await db.SaveChangesAsync();
            // The dossier asset is stored before the confirmation signatures start.
            await scope.ServiceProvider.GetRequiredService<BlobStorage>().PutAsync(BlobStorageFolders.Assets, "pdf-background.png",
                Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4//8/AAX+Av4N70a4AAAAAElFTkSuQmCC"));
        }
        using var key = RSA.Create(2048);
        var certificate = new CertificateRequest("CN=Confirmer", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1).CreateSelfSigned(DateTimeOffset.UtcNow, DateTimeOffset.UtcNow.AddDays(1)).RawData;
        // Signed in with GeneralManager on the authority, on top of scopeOf's Coordinator.
        IServiceScope agent() => scopeOf(confirmer, c => Melsano.Spa.Engine.Authentication.ClaimsPrincipalExtensions.SetRole(c.User, raId, Roles.GeneralManager));
        Melsano.AmpliaRegNg.Site.Controllers.OrdersController orders(IServiceScope scope) => controller<Melsano.AmpliaRegNg.Site.Controllers.OrdersController>(scope);

        using (var scope = agent())
        {
            // BusinessService is initialized for the confirmer before the order is taken from the
            // queue.
            await scope.ServiceProvider.GetRequiredService<Melsano.AmpliaRegNg.Site.Business.BusinessService>().InitializeAsync(confirmer, new Melsano.Spa.Engine.SubscriptionSpecifier(raId));
            Assert.Equal(waiting, (await orders(scope).StartConfirmationFromQueue()).OrderNumber);
        }
        // The scope is opened inside the lambda, so it is disposed even when the call throws.
        var stopped = await Assert.ThrowsAnyAsync<Exception>(async () =>
        {
            using var scope = agent();
            await orders(scope).StartConfirmationSignatures(waiting, new() { AgentCertificate = certificate });
        });

        Assert.True(stopped is Melsano.Pki.LicenseException || stopped.InnerException is Melsano.Pki.LicenseException, stopped.ToString());
    }

    [Fact]
    public async Task RegistrationAuthorities_TheCertificationAuthoritysCoordinatorCreatesOneWithItsCoordinator_ARegistrationAuthoritysCannot()
    {
        var coordinator = new User { Id = Guid.NewGuid(), Name = "Coordinator", Subject = "sub-coord", EmailAddress = "coord@example.com" };
        // The user named as the new authority's coordinator.
        var bia = new User { Id = Guid.NewGuid(), Name = "Bia", Subject = "sub-bia", EmailAddress = "bia@example.com", Identifier = "52998224725" };
        Guid caId;
        using (var scope = host.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            // The certification authority's id, read from the single registration authority.
            caId = (await db.RegistrationAuthorities.SingleAsync()).CertificationAuthorityId;
            db.AddRange(coordinator, bia);
            await db.SaveChangesAsync();
        }
        var contact = new Melsano.AmpliaRegNg.Api.Contact.ContactData { EmailAddress = "ar@example.com", Phone = "+5561955555555" };
        var request = new Melsano.AmpliaRegNg.Api.Authorities.RegistrationAuthorities.RegistrationAuthorityCreateRequest
        {
            CertificationAuthorityId = caId, Cnpj = "11444777000161", Name = "[RA] Asa Sul", CorporateName = "Asa Sul Ltda", ProcessNumber = "42", Contact = contact,
            Address = new Melsano.AmpliaRegNg.Api.Addresses.AddressRequest { Country = "Brazil", ZipCode = "70000000", Street = "SQS 102", District = "Asa Sul", StateCode = "DF", City = "Brasilia", Number = "1" },
            Responsible = new Melsano.AmpliaRegNg.Api.People.PersonRequest { Name = "ANA", Identifier = "52998224725", BirthDate = new DateTime(1980, 1, 2), Contact = contact },
            LegalRepresentant = new() { Name = "ANA", Identifier = "52998224725", BirthDate = new DateTime(1980, 1, 2), Contact = contact, Responsability = "Socia", Identification = "1234567", IdentificationExpediter = "SSP", IdentificationFederativeUnit = "DF" },
            Coordinator = new() { UserId = bia.Id, Contact = contact },
        };
        // A Coordinator scope moved onto the given subscription.
        IServiceScope on(Guid subscription) => scopeOf(coordinator, c =>
        {
            Melsano.Spa.Engine.Authentication.ClaimsPrincipalExtensions.SetRole(c.User, subscription, Roles.Coordinator);
            Melsano.Spa.Engine.EngineHttpContextExtensions.SetRequestSubscription(c, new Melsano.Spa.Engine.SubscriptionSpecifier(subscription));
        });
        var authorities = controller<Melsano.AmpliaRegNg.Site.Controllers.RegistrationAuthoritiesController>;

        // In scopeOf's default scope the subscription is the registration authority, so creation
        // is forbidden.
        using (var scope = scopeOf(coordinator))
            await Assert.ThrowsAsync<Melsano.Spa.Engine.Authorization.ForbiddenException>(() => authorities(scope).Create(request));
        Melsano.AmpliaRegNg.Api.Authorities.AuthorityBaseResponse created;
        using (var scope = on(caId))
        {
            // BusinessService is initialized on the certification authority before the action
            // runs.
            await scope.ServiceProvider.GetRequiredService<Melsano.AmpliaRegNg.Site.Business.BusinessService>().InitializeAsync(coordinator, new Melsano.Spa.Engine.SubscriptionSpecifier(caId));
            created = await authorities(scope).Create(request);
        }

        // The failure is shown in the assertion message if creation does not succeed.
        Assert.True(created.Success, created.CommonFailure?.ToString());
        using var check = host.Services.CreateScope();
        var db2 = check.ServiceProvider.GetRequiredService<AppDbContext>();
        var ra = await db2.RegistrationAuthorities.SingleAsync(r => r.Id == created.Id);
        // The new authority is under the same certification authority, in Starting status.
        Assert.Equal(("[RA] Asa Sul", caId, SubscriptionStatus.Starting), (ra.Name, ra.CertificationAuthorityId, ra.Status));
        // The named user holds Coordinator on the new authority.
        Assert.Contains(Roles.Coordinator, (await db2.SubscriptionAccess.SingleAsync(a => a.SubscriptionId == ra.Id && a.AgentId == bia.Id)).Roles);
    }

    [Fact]
    public async Task CsvReports_TheOrdersReportOnTheRegistrationAuthority_TheAgentsReportOnTheCertificationAuthority()
    {
        var number = await createBrazilOrderAsync(await RegNgSite.ApplicationKeyAsync(host, raId, Roles.ElectronicRegistrationAuthority));
        await seedAgentAsync();
        Guid caId;
        using (var scope = host.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            caId = (await db.RegistrationAuthorities.SingleAsync()).CertificationAuthorityId;
            // The single agent created by seedAgentAsync gets a mother's name that the report must
            // show.
            var agent = await db.RegistrationAgents.SingleAsync();
            agent.MotherName = "MARIA DA SILVA";
            await db.SaveChangesAsync();
            // The agents report lists the agents with a report transaction in its period (an update, here).
            scope.ServiceProvider.GetRequiredService<Melsano.AmpliaRegNg.Site.Business.RegistrationAgentService>().CreateReportTransaction(agent, RegistrationAgentReportEventTypes.RegistrationAgentUpdated);
            // Saves the report transaction separately, after the agent update.
            await db.SaveChangesAsync();
        }
        // Makes a new Coordinator key on the given subscription and gets a JSON string with the
        // file location. It then downloads that file and checks its type.
        async Task<string> exportAsync(Guid subscription, string path)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, path);
            request.Headers.Add("X-Api-Key", await RegNgSite.ApplicationKeyAsync(host, subscription, Roles.Coordinator));
            request.Headers.Add("X-Subscription", subscription.ToString());
            var located = await http.SendAsync(request);
            Assert.True(located.IsSuccessStatusCode, await located.Content.ReadAsStringAsync());
            // The location is trimmed of its leading slash and resolved against the test client's
            // base address.
            var file = await http.GetAsync((await located.Content.ReadFromJsonAsync<string>())!.TrimStart('/'));
            Assert.Equal("text/csv", file.Content.Headers.ContentType?.MediaType);
            return await file.Content.ReadAsStringAsync();
        }

        Assert.Contains(number, await exportAsync(raId, "api/reports/orders/csv-location"));
        // The window runs from yesterday to tomorrow, written yyyy-MM-dd, so today's transaction
        // falls inside it.
        Assert.Contains("MARIA DA SILVA", await exportAsync(caId, $"api/reports/car/csv-location?startDate={DateTimeOffset.UtcNow.AddDays(-1):yyyy-MM-dd}&endDate={DateTimeOffset.UtcNow.AddDays(1):yyyy-MM-dd}"));
    }

    [Fact]
    public async Task CertificationAuthorities_ItsCoordinatorRenamesIt_ItsAmpliaCaStaysFixed()
    {
        var coordinator = new User { Id = Guid.NewGuid(), Name = "Coordinator", Subject = "sub-coord", EmailAddress = "coord@example.com", Identifier = "52998224725" };
        CertificationAuthority ca;
        using (var scope = host.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            ca = await db.CertificationAuthorities.SingleAsync();
            // A Coordinator access on the certification authority, which authorizes the update.
            db.AddRange(coordinator, new SubscriptionAccess { Agent = coordinator, AgentId = coordinator.Id, SubscriptionId = ca.Id, Roles = [Roles.Coordinator] });
            await db.SaveChangesAsync();
        }
        var contact = new Melsano.AmpliaRegNg.Api.Contact.ContactData { EmailAddress = "ca@example.com", Phone = "+5561955555555" };
        // The request differs only in AmpliaCaId; everything else, including the coordinator, is
        // fixed.
        Melsano.AmpliaRegNg.Api.Authorities.CertificationAuthorities.CertificationAuthorityBaseRequest request(Guid? ampliaCaId) => new()
        {
            AmpliaCaId = ampliaCaId, Name = "[CA] Renamed", CorporateName = "Test", ProcessNumber = "1", Contact = contact,
            Address = new Melsano.AmpliaRegNg.Api.Addresses.AddressRequest { Country = "Brazil", ZipCode = "70000000", Street = "S", District = "D", StateCode = "DF", City = "Brasilia", Number = "1" },
            Responsible = new Melsano.AmpliaRegNg.Api.People.PersonRequest { Name = "ANA", Identifier = "11111111111", BirthDate = new DateTime(1980, 1, 2), Contact = contact },
            LegalRepresentant = new() { Name = "ANA", Identifier = "11111111111", BirthDate = new DateTime(1980, 1, 2), Contact = contact, Responsability = "R", Identification = "1", IdentificationExpediter = "EX", IdentificationFederativeUnit = "DF" },
            Coordinator = new() { UserId = coordinator.Id, Contact = contact },
        };
        async Task<Melsano.AmpliaRegNg.Api.Authorities.AuthorityBaseResponse> updateAsync(Guid? ampliaCaId)
        {
            // Role and initialized subscription are both the certification authority.
            using var scope = scopeOf(coordinator, c => Melsano.Spa.Engine.Authentication.ClaimsPrincipalExtensions.SetRole(c.User, ca.Id, Roles.Coordinator));
            await scope.ServiceProvider.GetRequiredService<Melsano.AmpliaRegNg.Site.Business.BusinessService>().InitializeAsync(coordinator, new Melsano.Spa.Engine.SubscriptionSpecifier(ca.Id));
            return await controller<Melsano.AmpliaRegNg.Site.Controllers.CertificationAuthoritiesController>(scope).Update(ca.Id, request(ampliaCaId));
        }

        // A new AmpliaCaId is refused with EntityNotFound, and the name is left unchanged.
        var moved = await Assert.ThrowsAsync<ApiException>(() => updateAsync(Guid.NewGuid()));
        // The authority's own AmpliaCaId lets the rename through.
        var renamed = await updateAsync(ca.AmpliaCaId);

        Assert.Equal(ErrorCodes.EntityNotFound, moved.ErrorCode);
        Assert.True(renamed.Success, renamed.CommonFailure?.ToString());
        using var check = host.Services.CreateScope();
        Assert.Equal("[CA] Renamed", (await check.ServiceProvider.GetRequiredService<AppDbContext>().CertificationAuthorities.SingleAsync()).Name);
    }

    [Fact]
    public async Task RolesConflict_AnAgentMayBeAgentOfAnotherAuthorityOfTheCertificationAuthority_AnAccessHoldingAgentAndCoordinatorKeepsBoth()
    {
        var bia = new User { Id = Guid.NewGuid(), Name = "Bia", Subject = "sub-bia", EmailAddress = "bia@example.com" };
        var caio = new User { Id = Guid.NewGuid(), Name = "Caio", Subject = "sub-caio", EmailAddress = "caio@example.com" };
        var otherRaId = Guid.NewGuid();
        using (var scope = host.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            var ra = await db.RegistrationAuthorities.Include(r => r.Responsible).Include(r => r.LegalRepresentant).SingleAsync();
            var otherRa = new RegistrationAuthority { Id = otherRaId, Name = "[RA] Other", CorporateName = "Other", Cnpj = "11444777000161", LegalRepresentant = ra.LegalRepresentant, Responsible = ra.Responsible, EmailAddress = "other@example.com", Phone = ra.Phone, Country = "Brazil", ZipCode = "70000000", Street = "S", AddressNumber = "1", District = "D", City = "Brasilia", StateCode = "DF", ProcessNumber = "2", Status = SubscriptionStatus.Active, CreationDate = DateTimeOffset.UtcNow, UpdateDate = DateTimeOffset.UtcNow, CertificationAuthorityId = ra.CertificationAuthorityId };
            // One user holds ValidationAgent on the seeded authority, and the other holds
            // ValidationAgent and Coordinator there.
            db.AddRange(bia, caio, otherRa,
                new SubscriptionAccess { Agent = bia, AgentId = bia.Id, SubscriptionId = raId, Roles = [Roles.ValidationAgent] },
                new SubscriptionAccess { Agent = caio, AgentId = caio.Id, SubscriptionId = raId, Roles = [Roles.ValidationAgent, Roles.Coordinator] });
            await db.SaveChangesAsync();
        }
        using var check = host.Services.CreateScope();
        var checkDb = check.ServiceProvider.GetRequiredService<AppDbContext>();
        var accesses = check.ServiceProvider.GetRequiredService<Melsano.AmpliaRegNg.Site.Business.SubscriptionAccessService>();

        // ValidationAgent on another authority of the same certification authority is no conflict.
        var agentElsewhere = await accesses.HasRolesConflictAsync(await checkDb.Users.SingleAsync(u => u.Id == bia.Id), await checkDb.RegistrationAuthorities.SingleAsync(r => r.Id == otherRaId), [Roles.ValidationAgent]);
        // Asking for the same pair of roles already held together is no conflict.
        var bothKept = await accesses.HasRolesConflictAsync(await checkDb.Users.SingleAsync(u => u.Id == caio.Id), await checkDb.RegistrationAuthorities.SingleAsync(r => r.Id == raId), [Roles.ValidationAgent, Roles.Coordinator]);

        Assert.False(agentElsewhere);
        Assert.False(bothKept);
    }

    [Fact]
    public async Task CoordinatorCount_AnAgentsOtherRolesAreUpdated_ThoughTheAuthorityHasTwoCoordinators()
    {
        // Three users, each with its own subject and email.
        var users = new[] { "bia", "caio", "dani" }.Select(n => new User { Id = Guid.NewGuid(), Name = n, Subject = "sub-" + n, EmailAddress = n + "@example.com" }).ToArray();
        using (var scope = host.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            db.AddRange(users);
            // i < 2 makes the first two users coordinators; the third is a validation agent.
            db.AddRange(users.Select((u, i) => new SubscriptionAccess { Agent = u, AgentId = u.Id, SubscriptionId = raId, Roles = i < 2 ? [Roles.Coordinator] : [Roles.ValidationAgent] }));
            await db.SaveChangesAsync();
        }
        using var check = host.Services.CreateScope();
        var checkDb = check.ServiceProvider.GetRequiredService<AppDbContext>();

        // Adding Supervisor to the third user's roles returns no failure, even though the
        // authority has two coordinators.
        var failure = await check.ServiceProvider.GetRequiredService<Melsano.AmpliaRegNg.Site.Business.SubscriptionAccessService>().UpdateAgentSubscriptionAccessAsync(
            await checkDb.Users.SingleAsync(u => u.Id == users[2].Id), await checkDb.RegistrationAuthorities.SingleAsync(r => r.Id == raId), [Roles.ValidationAgent, Roles.Supervisor]);

        Assert.Null(failure);
    }

    [Fact]
    public async Task EventData_TheAuthoritysAuditorReadsItsEventsData_AnApplicationWithoutEventsViewCannot()
    {
        var auditor = await RegNgSite.ApplicationKeyAsync(host, raId, Roles.Auditor);
        var sales = await RegNgSite.ApplicationKeyAsync(host, raId, Roles.ElectronicRegistrationAuthority);
        int eventId;
        using (var scope = host.Services.CreateScope())
        {
            // The event is on an order entity with a random id, in the authority's subscription.
            var (recorded, _) = scope.ServiceProvider.GetRequiredService<Melsano.AmpliaRegNg.Site.Business.Repositories.EntitiesRepository>().AddEvent(
                null!, EventTypes.OrderDocumentValidationCompleted, EntityTypes.Order, Guid.NewGuid(), new Melsano.Spa.Engine.SubscriptionSpecifier(raId), "done", new EventData { ReasonDesc = "checked" });
            await scope.ServiceProvider.GetRequiredService<AppDbContext>().SaveChangesAsync();
            eventId = recorded.Id;
        }

        // The auditor of the authority reads the event's data.
        var read = await sendAsync(auditor, HttpMethod.Get, $"api/events/{eventId}/data");

        Assert.Equal(HttpStatusCode.OK, read.StatusCode);
        Assert.Contains("checked", await read.Content.ReadAsStringAsync());
        // The sales application's key is refused with 403 on the same data.
        Assert.Equal(HttpStatusCode.Forbidden, (await sendAsync(sales, HttpMethod.Get, $"api/events/{eventId}/data")).StatusCode);
    }

    [Fact]
    public async Task EventData_TheSuspectedFaceBiometricsIsServedAsTheImageItIs()
    {
        var auditor = await RegNgSite.ApplicationKeyAsync(host, raId, Roles.Auditor);
        var blobId = Guid.NewGuid();
        int eventId;
        using (var scope = host.Services.CreateScope())
        {
            // Four bytes are stored under the order's suspected face biometrics folder.
            await scope.ServiceProvider.GetRequiredService<BlobStorage>().PutAsync(BlobStorageFolders.OrderSuspectedFaceBiometrics, blobId.ToString(), [0x89, 0x50, 0x4E, 0x47]);
            var (recorded, _) = scope.ServiceProvider.GetRequiredService<Melsano.AmpliaRegNg.Site.Business.Repositories.EntitiesRepository>().AddEvent(
                null!, EventTypes.MarkedAsSuspect, EntityTypes.Order, Guid.NewGuid(), new Melsano.Spa.Engine.SubscriptionSpecifier(raId), null, new EventData { SuspectedFaceBiometricsBlobId = blobId, SuspectedFaceBiometricsMimeType = "image/png" });
            await scope.ServiceProvider.GetRequiredService<AppDbContext>().SaveChangesAsync();
            eventId = recorded.Id;
        }
        // The event data JSON has a suspectedFaceBiometrics object with a location.
        var data = System.Text.Json.JsonDocument.Parse(await (await sendAsync(auditor, HttpMethod.Get, $"api/events/{eventId}/data")).Content.ReadAsStringAsync());

        // preview=false is joined with &, because the location already has a query string.
        var download = await http.GetAsync(data.RootElement.GetProperty("suspectedFaceBiometrics").GetProperty("location").GetString() + "&preview=false");

        Assert.Equal(HttpStatusCode.OK, download.StatusCode);
        // Served as image/png, with the blob id plus .png as the file name.
        Assert.Equal(("image/png", blobId + ".png"), (download.Content.Headers.ContentType!.MediaType, download.Content.Headers.ContentDisposition!.FileName));
    }

    [Fact]
    public async Task RegistrationAgentRules_OneActiveAgentPerUser_APlaceOfTheAuthority_ARole_CertificationAuthorityConfirmationOnlyForConfirmationAgents()
    {
        var coordinator = new User { Id = Guid.NewGuid(), Name = "Coordinator", Subject = "sub-coord", EmailAddress = "coord@example.com" };
        var bia = new User { Id = Guid.NewGuid(), Name = "Bia", Subject = "sub-bia", EmailAddress = "bia@example.com" };
        var caio = new User { Id = Guid.NewGuid(), Name = "Caio", Subject = "sub-caio", EmailAddress = "caio@example.com" };
        Guid caId, otherPlaceId;
        ServicePlace place;
        using (var scope = host.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            // The seeded place, saved below together with the rest.
            place = await seedServicePlaceAsync(db);
            var ra = await db.RegistrationAuthorities.Include(r => r.Responsible).Include(r => r.LegalRepresentant).SingleAsync();
            caId = ra.CertificationAuthorityId;
            // A second registration authority under the same certification authority.
            var otherRa = new RegistrationAuthority { Id = Guid.NewGuid(), Name = "[RA] Other", CorporateName = "Other", Cnpj = "11444777000161", LegalRepresentant = ra.LegalRepresentant, Responsible = ra.Responsible, EmailAddress = "other@example.com", Phone = ra.Phone, Country = "Brazil", ZipCode = "70000000", Street = "S", AddressNumber = "1", District = "D", City = "Brasilia", StateCode = "DF", ProcessNumber = "2", Status = SubscriptionStatus.Active, CreationDate = DateTimeOffset.UtcNow, UpdateDate = DateTimeOffset.UtcNow, CertificationAuthorityId = caId };
            // A place of that second authority, which is the wrong authority for raId.
            var otherPlace = new ServicePlace { Id = Guid.NewGuid(), Name = "[SP] Other", CorporateName = "Other", Responsible = ra.Responsible, EmailAddress = "sp2@example.com", Phone = ra.Phone, Country = "Brazil", ZipCode = "70000000", Street = "S", AddressNumber = "1", District = "D", City = "Brasilia", StateCode = "DF", RegistrationAuthority = otherRa, Type = place.Type, AmbientType = place.AmbientType, Status = SubscriptionStatus.Active, CreationDate = DateTimeOffset.UtcNow, UpdateDate = DateTimeOffset.UtcNow };
            otherPlaceId = otherPlace.Id;
            db.AddRange(coordinator, bia, caio, otherRa, otherPlace);
            await db.SaveChangesAsync();
        }
        // Adds Coordinator on the certification authority to scopeOf's Coordinator on the
        // registration authority.
        async Task<Melsano.AmpliaRegNg.Api.RegistrationAgents.CreateRegistrationAgentResponse> createAsync(Melsano.AmpliaRegNg.Api.RegistrationAgents.CreateRegistrationAgentRequest request)
        {
            // The coordinator of the authority and of its certification authority (CA confirmation asks both).
            using var scope = scopeOf(coordinator, c => Melsano.Spa.Engine.Authentication.ClaimsPrincipalExtensions.SetRole(c.User, caId, Roles.Coordinator));
            return await controller<Melsano.AmpliaRegNg.Site.Controllers.RegistrationAuthoritiesController>(scope).CreateRegistrationAgent(raId, request);
        }

        // Asks for certification authority confirmation and fraud prevention on a validation-only
        // agent. The request still succeeds.
        var withCaConfirmation = agentRequest(place.Id, bia.Id, brazilAgentData());
        withCaConfirmation.AllowCertificationAuthorityConfirmation = withCaConfirmation.FraudPrevention = true;
        Assert.True((await createAsync(withCaConfirmation)).Success);
        // The same user a second time fails with AlreadyExists.
        Assert.Equal(CreateRegistrationAgentFailures.AlreadyExists, (await createAsync(agentRequest(place.Id, bia.Id, brazilAgentData()))).Failure);
        // A place of the other authority is refused with ServicePlaceRaNotMatch.
        var elsewhere = await Assert.ThrowsAsync<ApiException>(() => createAsync(agentRequest(otherPlaceId, caio.Id, brazilAgentData())));
        var roleless = agentRequest(place.Id, caio.Id, brazilAgentData());
        // With no role chosen, creation fails with RegistrationAgentWithoutRoles.
        roleless.IsValidationAgent = false;
        var noRole = await Assert.ThrowsAsync<ApiException>(() => createAsync(roleless));
        var confirmation = agentRequest(place.Id, caio.Id, brazilAgentData());
        // A confirmation agent that is also a validation agent, with both options asked for.
        confirmation.IsConfirmationAgent = confirmation.AllowCertificationAuthorityConfirmation = confirmation.FraudPrevention = true;
        Assert.True((await createAsync(confirmation)).Success);

        Assert.Equal(ErrorCodes.ServicePlaceRaNotMatch, elsewhere.ErrorCode);
        Assert.Equal(ErrorCodes.RegistrationAgentWithoutRoles, noRole.ErrorCode);
        using var check = host.Services.CreateScope();
        var agents = await check.ServiceProvider.GetRequiredService<AppDbContext>().RegistrationAgents.ToListAsync();
        // A validation agent keeps neither CA confirmation nor fraud prevention; a confirmation agent keeps both.
        Assert.Equal((false, false), agents.Where(a => a.UserId == bia.Id).Select(a => (a.AllowCertificationAuthorityConfirmation, a.FraudPrevention)).Single());
        Assert.Equal((true, true), agents.Where(a => a.UserId == caio.Id).Select(a => (a.AllowCertificationAuthorityConfirmation, a.FraudPrevention)).Single());
        // The roles are sorted before comparing, so their stored order does not matter.
        Assert.Equal([Roles.ValidationAgent, Roles.ConfirmationAgent], agents.Single(a => a.UserId == caio.Id).Roles.Order());
    }

    [Fact]
    public async Task HolderDocumentRules_TypesTheHolderTypeTakes_ASubtypeWithItsPart_ADeletedOneIsReplaced()
    {
        var manager = await RegNgSite.ApplicationKeyAsync(host, raId, Roles.GeneralManager);
        var holderType = new HolderType { Id = Guid.NewGuid(), Name = "Pessoa Fisica", Code = "PF", CreationDate = DateTimeOffset.UtcNow, UpdateDate = DateTimeOffset.UtcNow, RequiredDocumentTypes = [nameof(HolderFileTypes.Identification)], OptionalDocumentTypes = [] };
        var (first, second) = (Guid.NewGuid(), Guid.NewGuid());
        using (var scope = host.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            holderType.CertificationAuthorityId = (await db.Set<CertificateType>().SingleAsync(t => t.Id == typeId)).CertificationAuthorityId;
            db.Add(new AllowedHolderType { Id = Guid.NewGuid(), HolderType = holderType, CertificateTypeId = typeId });
            await db.SaveChangesAsync();
            // Each upload's bytes are its own Guid's bytes, so a download identifies which upload
            // it came from.
            foreach (var upload in new[] { first, second })
                await scope.ServiceProvider.GetRequiredService<BlobStorage>().PutAsync(BlobStorageFolders.Uploads, upload.ToString(), upload.ToByteArray());
        }
        var number = await createBrazilOrderAsync(await RegNgSite.ApplicationKeyAsync(host, raId, Roles.ElectronicRegistrationAuthority));
        // A document with an optional subtype and part.
        Melsano.AmpliaRegNg.Api.Holders.UploadHolderFileRequest file(Guid upload, HolderFileTypes type, HolderFileSubtypes? subtype = null, DocumentParts? part = null)
            => new() { StorageId = upload, FileName = "doc.jpg", MimeType = "image/jpeg", Type = type.ToString(), Subtype = subtype, DocumentPart = part };
        // Returns "OK" on success, otherwise the error body, so the error code can be searched
        // for.
        async Task<string> updateAsync(List<Guid> deleted, params Melsano.AmpliaRegNg.Api.Holders.UploadHolderFileRequest[] added)
        {
            var response = await sendAsync(manager, HttpMethod.Post, $"api/orders/{number}/holder/documents", new UpdateHolderDocumentsRequest { HolderTypeId = holderType.Id, AddedDocuments = [.. added], DeletedDocuments = deleted });
            return response.IsSuccessStatusCode ? "OK" : await response.Content.ReadAsStringAsync();
        }

        // AddressProof is not among the holder type's documents, so the whole update is refused.
        Assert.Contains(nameof(ErrorCodes.CannotAddHolderFileDueToHolderTypeMismatch), await updateAsync([], file(first, HolderFileTypes.Identification), file(second, HolderFileTypes.AddressProof)));
        // A Cnh subtype without a document part is refused with RequiredDocumentParts.
        Assert.Contains(nameof(ErrorCodes.RequiredDocumentParts), await updateAsync([], file(first, HolderFileTypes.Identification, HolderFileSubtypes.Cnh)));
        // A Dni subtype is refused with a flavour mismatch on this Brazil-flavoured site.
        Assert.Contains(nameof(ErrorCodes.CannotAddHolderFileDueToFlavourMismatch), await updateAsync([], file(first, HolderFileTypes.Identification, HolderFileSubtypes.Dni, DocumentParts.Front)));
        // A Cnh subtype with its front part is accepted.
        Assert.Equal("OK", await updateAsync([], file(first, HolderFileTypes.Identification, HolderFileSubtypes.Cnh, DocumentParts.Front)));
        // The id of the single listed document.
        var firstId = (await (await sendAsync(manager, HttpMethod.Get, $"api/orders/{number}/holder/documents")).Content.ReadFromJsonAsync<List<Melsano.AmpliaRegNg.Api.Holders.HolderFileModel>>(json))!.Single().Id;
        // Deleting the only required document leaves none, unless another takes its place.
        Assert.Contains(nameof(ErrorCodes.DossierHolderDocsNotInformed), await updateAsync([firstId]));
        // Deleting it while adding another Identification document is accepted.
        Assert.Equal("OK", await updateAsync([firstId], file(second, HolderFileTypes.Identification)));

        var listed = await (await sendAsync(manager, HttpMethod.Get, $"api/orders/{number}/holder/documents")).Content.ReadFromJsonAsync<List<Melsano.AmpliaRegNg.Api.Holders.HolderFileModel>>(json);
        // The one remaining document is new, and it downloads as the second upload's bytes.
        Assert.NotEqual(firstId, Assert.Single(listed!).Id);
        Assert.Equal(second.ToByteArray(), await http.GetByteArrayAsync(listed!.Single().Location.TrimStart('/')));
        using var check = host.Services.CreateScope();
        // With the Cnh document replaced by one without a subtype, CnhUploaded is false.
        Assert.False((await check.ServiceProvider.GetRequiredService<AppDbContext>().Set<BrazilOrder>().SingleAsync()).CnhUploaded);
    }

    [Fact]
    public async Task FillOrderTransactionsCommand_AFacematchValidationOfAnOrderWithoutTransactionsBecomesOne()
    {
        var number = await createBrazilOrderAsync(await RegNgSite.ApplicationKeyAsync(host, raId, Roles.ElectronicRegistrationAuthority));
        using (var scope = host.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            var order = await db.Orders.SingleAsync();
            // Removes every order transaction, including any made at creation, so the order has
            // none.
            db.RemoveRange(db.Set<OrderTransaction>());
            // Records a completed document validation whose description is the text the command
            // reads.
            scope.ServiceProvider.GetRequiredService<Melsano.AmpliaRegNg.Site.Business.Repositories.EntitiesRepository>().AddEvent(null!, EventTypes.OrderDocumentValidationCompleted, order, "AcertpixFacematch: Facematch approved");
            await db.SaveChangesAsync();
        }

        var console = Console.In;
        Console.SetIn(new StringReader("Y\n"));
        // The command also asks for confirmation, so Y is fed on the console.
        var exit = await host.Services.GetRequiredService<Melsano.Spa.Engine.Commands.CommandManager>().RunAsync(host.Services, ["fill-order-transactions"]);
        Console.SetIn(console);

        // Exit code 0 means the command finished.
        Assert.Equal(0, exit);
        using var check = host.Services.CreateScope();
        var transaction = await check.ServiceProvider.GetRequiredService<AppDbContext>().Set<OrderTransaction>().SingleAsync();
        // One transaction is created, with the facematch subtype, the DocumentValidation type and
        // quantity 1.
        Assert.Equal((OrderTransactionSubtype.AcertpixFacematch, OrderTransactionType.DocumentValidation, 1), (transaction.Subtype, transaction.Type, transaction.Quantity));
    }
}
