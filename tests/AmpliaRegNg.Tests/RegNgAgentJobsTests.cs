/*
 * Runs the registration site in a test host and calls its controllers over HTTP. The calls use API
 * keys for applications holding a role on the seeded registration authority, sometimes with a root
 * role. Each test gets a fresh host and seed through InitializeAsync, which xUnit calls before
 * every test on a new instance, and the shared collection keeps these tests from running in
 * parallel. Tests seed rows, blobs and caches in their own scopes, act over HTTP or run a job,
 * then read the database in a new scope. The last test checks permissions directly through the
 * role authorization service.
 */
using System.Net;
using System.Net.Http.Json;
using System.Security.Claims;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.AmpliaRegNg.Site;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Authentication;
using Melsano.AmpliaRegNg.Api.Authorities;
using Microsoft.AspNetCore.TestHost;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace AmpliaRegNg.Tests;

/// <summary>
/// Jobs through the site's controllers over HTTP (orders, reports, SAF occurrences, the Acertpix inbound webhook), as applications
/// holding subscription or root roles (their keys made as the engine makes them), and the role rules they rest on.
/// </summary>
[Collection(RegNgSite.Collection)]
public class RegNgAgentJobsTests : IAsyncLifetime
{
    IHost host = null!;
    HttpClient http = null!;
    /// <summary>
    /// The seeded registration authority and certificate type; every order and request below refers
    /// to them.
    /// </summary>
    Guid raId, typeId;

    public async Task InitializeAsync()
    {
        // A new host per test; the tests' SingleAsync reads expect only the rows that test
        // created.
        host = await RegNgSite.ServeAsync();
        http = host.GetTestClient();
        using var scope = host.Services.CreateScope();
        (raId, typeId) = await RegNgSite.SeedBrazilAuthoritiesAsync(scope.ServiceProvider);
    }

    public async Task DisposeAsync()
    {
        await RegNgSite.StopAsync(host);
    }

    /// <summary>
    /// Each key is made for an application holding the role on the seeded authority, plus the root
    /// role when given.
    /// </summary>
    Task<string> applicationKeyAsync(Roles role, RootRoles? rootRole = null) => RegNgSite.ApplicationKeyAsync(host, raId, role, rootRole);

    async Task<HttpResponseMessage> sendAsync(string apiKey, HttpMethod method, string path, object? body = null)
    {
        // A null body sends no content, as for the GET calls and the agreement preview.
        var request = new HttpRequestMessage(method, path) { Content = body == null ? null : JsonContent.Create(body) };
        request.Headers.Add("X-Api-Key", apiKey);
        // Every call names the seeded authority as its subscription, so role checks are made
        // against it.
        request.Headers.Add("X-Subscription", raId.ToString());
        return await http.SendAsync(request);
    }

    object brazilOrder() => new OrderCreateRequest<BrazilOrderCreateParameters>
    {
        RegistrationAuthority = new AuthorityReference { Id = raId },
        CertificateType = new CertificateTypeReference { Id = typeId }, IssueType = IssueTypes.Presential, Validity = new PeriodModel { Years = 1 },
        Parameters = new BrazilOrderCreateParameters { Cpf = "12345678909", Name = "FULANO DE TAL", BirthDate = "1980-01-02" },
        Contact = new Melsano.AmpliaRegNg.Api.Contact.ContactData { EmailAddress = "fulano@example.com", Phone = "+5561955555555" },
    };

    [Fact]
    public async Task Orders_ASalesApplicationCreates_TheManagerListsAndDeclines_AnAuditorCannotCreate()
    {
        var sales = await applicationKeyAsync(Roles.ElectronicRegistrationAuthority);
        var manager = await applicationKeyAsync(Roles.GeneralManager);
        var auditor = await applicationKeyAsync(Roles.Auditor);

        var created = await sendAsync(sales, HttpMethod.Post, "api/brazil/orders", brazilOrder());
        Assert.Equal(HttpStatusCode.OK, created.StatusCode);
        var number = (await created.Content.ReadFromJsonAsync<OrderCreateResponse>())!.Number;
        var listed = await sendAsync(manager, HttpMethod.Get, "api/orders");
        // Declination is addressed by the order number returned at creation, not by its id.
        var declined = await sendAsync(manager, HttpMethod.Post, $"api/orders/{number}/declination", new OrderDeclinationRequest { Reason = OrderDeclineReasons.ExpiredDocuments, Description = "expired" });
        // The auditor's refused creation adds no order, so SingleAsync below finds just the
        // declined one.
        var refused = await sendAsync(auditor, HttpMethod.Post, "api/brazil/orders", brazilOrder());

        Assert.Contains(number, await listed.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.OK, declined.StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, refused.StatusCode);
        using var scope = host.Services.CreateScope();
        // Read in a new scope after the calls, so it sees what the site saved.
        Assert.Equal(OrderStatus.Declined, (await scope.ServiceProvider.GetRequiredService<AppDbContext>().Orders.SingleAsync()).Status);
    }

    /// <summary>
    /// Creates one order as a sales application and returns its number for the route-based calls.
    /// </summary>
    async Task<string> createOrderAsync()
    {
        var created = await sendAsync(await applicationKeyAsync(Roles.ElectronicRegistrationAuthority), HttpMethod.Post, "api/brazil/orders", brazilOrder());
        return (await created.Content.ReadFromJsonAsync<OrderCreateResponse>())!.Number;
    }

    [Fact]
    public async Task OrdersReport_TheManagersHoldsTheAuthoritysOrder()
    {
        var number = await createOrderAsync();

        // The report is read with a manager key, not the creating application's.
        var report = await sendAsync(await applicationKeyAsync(Roles.GeneralManager), HttpMethod.Get, "api/reports/orders?limit=10");

        Assert.Equal(HttpStatusCode.OK, report.StatusCode);
        Assert.Contains(number, await report.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task AcertpixWebhook_TheDocumentValidationServiceReportsAScore_TheValidationTakesItsStatus()
    {
        var number = await createOrderAsync();
        // Inserted directly as Processing; its id is the Chave the webhook payload carries, which
        // ties the callback to this validation.
        var validation = new DocumentValidation { Id = Guid.NewGuid(), Type = DocumentValidationTypes.AcertpixDocumentoscopia, Status = DocumentValidationStatus.Processing };
        using (var scope = host.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            validation.OrderId = (await db.Orders.SingleAsync(o => o.Number == number)).Id;
            db.Add(validation);
            await db.SaveChangesAsync();
        }
        var payload = new { Analise = new { Id = 7, Chave = validation.Id.ToString(), Status = 15 }, Produto = "Documentoscopia Score" };

        // A manager key without the document validation service root role is refused with 403; the
        // same payload then succeeds with that root role.
        var refused = await sendAsync(await applicationKeyAsync(Roles.GeneralManager), HttpMethod.Post, "api/acertpix-webhook", payload);
        var taken = await sendAsync(await applicationKeyAsync(Roles.Auditor, RootRoles.DocumentValidationService), HttpMethod.Post, "api/acertpix-webhook", payload);

        Assert.Equal(HttpStatusCode.Forbidden, refused.StatusCode);
        Assert.Equal(HttpStatusCode.OK, taken.StatusCode);
        using var check = host.Services.CreateScope();
        // Only the call that succeeded can have moved the validation out of Processing.
        Assert.Equal(DocumentValidationStatus.Approved, (await check.ServiceProvider.GetRequiredService<AppDbContext>().Set<DocumentValidation>().SingleAsync()).Status);
    }

    [Fact]
    public async Task AgreementPreview_TheManagerGetsTheAgreementAsAPdfByItsLink()
    {
        var number = await createOrderAsync();
        var manager = await applicationKeyAsync(Roles.GeneralManager);
        // The PDF background is a customizable asset the installation puts in the blob storage (a white pixel here);
        // the issue key 1 the agreement shows is the one validation gives the order.
        using (var scope = host.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            (await db.Orders.SingleAsync()).SetIssueKey1(scope.ServiceProvider.GetRequiredService<Microsoft.AspNetCore.DataProtection.IDataProtectionProvider>(), "KEY1-2345");
            await db.SaveChangesAsync();
            await scope.ServiceProvider.GetRequiredService<Melsano.AmpliaRegNg.Site.Services.BlobStorage>().PutAsync(Melsano.AmpliaRegNg.Site.Classes.BlobStorageFolders.Assets, "pdf-background.png",
                Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4//8/AAX+Av4N70a4AAAAAElFTkSuQmCC"));
        }

        // The preview answers with a link, not with the file.
        var preview = await sendAsync(manager, HttpMethod.Post, $"api/orders/{number}/agreement/preview");
        Assert.Equal(HttpStatusCode.OK, preview.StatusCode);
        var link = (await preview.Content.ReadFromJsonAsync<AgreementPreviewResponse>())!.Url;
        // The link is relative; trimmed of its leading slash it is fetched with the test client,
        // without the API key and subscription headers that sendAsync adds.
        var file = await http.GetAsync(link.TrimStart('/'));

        Assert.Equal(HttpStatusCode.OK, file.StatusCode);
        // A PDF file starts with the bytes %PDF.
        Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString((await file.Content.ReadAsByteArrayAsync())[..4]));
    }

    [Fact]
    public async Task SafOccurrences_TheOwnerSearchesByNumber_PhotolessOnesLeftOut()
    {
        using (var scope = host.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            // Numbers 1001 and 1002 match the search number 10 and 2001 does not; 1002 has no
            // photos, so only 1001 is expected.
            db.AddRange(new SafOccurrence { Id = Guid.NewGuid(), Number = "1001", PhotoCount = 1 }, new SafOccurrence { Id = Guid.NewGuid(), Number = "1002", PhotoCount = 0 },
                new SafOccurrence { Id = Guid.NewGuid(), Number = "2001", PhotoCount = 1 });
            await db.SaveChangesAsync();
        }

        // An Auditor holding the Owner root role runs the search.
        var found = await sendAsync(await applicationKeyAsync(Roles.Auditor, RootRoles.Owner), HttpMethod.Get, "api/saf-occurrences?type=GenericSearchByFeature&number=10&limit=10");

        var body = await found.Content.ReadAsStringAsync();
        Assert.Equal(HttpStatusCode.OK, found.StatusCode);
        Assert.Contains("1001", body);
        Assert.DoesNotContain("1002", body);
        Assert.DoesNotContain("2001", body);
    }

    [Fact]
    public async Task SafOccurrencesProcess_TheJobReadsTheSyncedReply_ItsPhotosIdentificationCpfAndPhone()
    {
        var blobId = Guid.NewGuid();
        // A reply with two attachments of the seeded types 7 and 1, one document of type 1, and a
        // person with a formatted CPF and phone.
        var reply = new Melsano.SafClient.TRespostaSincronizaOcorrencia
        {
            ocorrencia = new()
            {
                dataDaOcorrencia = new DateTime(2026, 1, 2), anexos = [new() { tipo = 7 }, new() { tipo = 1 }], documentos = [new() { tipo = 1, primeiroNumero = "12.345.678-9" }],
                pessoa = new() { cpf = "123.456.789-09", telefone = "(61) 99555-5555" },
            },
        };
        using (var scope = host.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            // The document types as the SAF sync stores them, and an occurrence whose reply the occurrences sync stored.
            db.AddRange(new SafEntity { Id = Guid.NewGuid(), Type = SafEntityTypes.TiposDeDocumentos, Code = 7, Name = "Foto" },
                new SafEntity { Id = Guid.NewGuid(), Type = SafEntityTypes.TiposDeDocumentos, Code = 1, Name = "Documento de identidade" },
                new SafOccurrence { Id = Guid.NewGuid(), Number = "3001", BlobId = blobId, PendingProcess = true });
            await db.SaveChangesAsync();
            // The job reads the occurrence's reply from this blob, found by the occurrence's
            // BlobId.
            await scope.ServiceProvider.GetRequiredService<BlobStorage>().PutStringAsync(Melsano.AmpliaRegNg.Site.Classes.BlobStorageFolders.SafOccurence, blobId, Newtonsoft.Json.JsonConvert.SerializeObject(reply));
            // Refreshed after the document types are saved, so the cache holds them before the job
            // runs.
            await scope.ServiceProvider.GetRequiredService<Melsano.AmpliaRegNg.Site.Services.SafCache>().RefreshAsync(CancellationToken.None);
            await scope.ServiceProvider.GetRequiredService<Melsano.AmpliaRegNg.Site.Jobs.ISafOccurrencesProcessJob>().RunAsync(Hangfire.JobCancellationToken.Null);
        }

        using var check = host.Services.CreateScope();
        var occurrence = await check.ServiceProvider.GetRequiredService<AppDbContext>().SafOccurrences.SingleAsync();
        // Expected: no longer pending; one photo, from the attachment of type 7, Foto; CPF and
        // identification reduced to digits; the phone in international form with the country code.
        Assert.Equal((false, 1, "12345678909", "123456789", "+5561995555555"), (occurrence.PendingProcess, occurrence.PhotoCount, occurrence.Cpf, occurrence.Identification, occurrence.Phone));
    }

    [Fact]
    public async Task SafOccurrencesProcess_AnOccurrenceWhoseSaveFailsStaysPendingWithTheFeaturesItHad_TheNextIsProcessed()
    {
        // Fixed ids let the check order the two occurrences, the failing one first.
        var (failingId, nextId) = (Guid.Parse("00000000-0000-0000-0000-000000000001"), Guid.Parse("00000000-0000-0000-0000-000000000002"));
        var (failingBlob, nextBlob) = (Guid.NewGuid(), Guid.NewGuid());
        // Both replies carry feature option 11, the seeded Azuis value, and the same CPF; only the
        // phone differs.
        Melsano.SafClient.TRespostaSincronizaOcorrencia reply(string phone) => new()
        {
            ocorrencia = new() { dataDaOcorrencia = new DateTime(2026, 1, 2), pessoa = new() { cpf = "123.456.789-09", telefone = phone, caracteristicas = [new() { opcao = 11 }] } },
        };
        using (var scope = host.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            var eyes = new SafFeatureType { Id = Guid.NewGuid(), Code = 10, Name = "Olhos" };
            var blue = new SafFeatureValue { Id = Guid.NewGuid(), Code = 11, Name = "Azuis", Type = eyes };
            db.AddRange(new SafEntity { Id = Guid.NewGuid(), Type = SafEntityTypes.TiposDeDocumentos, Code = 7, Name = "Foto" },
                new SafEntity { Id = Guid.NewGuid(), Type = SafEntityTypes.TiposDeDocumentos, Code = 1, Name = "Documento de identidade" },
                eyes, blue,
                // Processed before, and synced again since.
                new SafOccurrence { Id = failingId, Number = "3001", BlobId = failingBlob, PendingProcess = true, Features = [new() { Id = Guid.NewGuid(), Feature = blue }] },
                new SafOccurrence { Id = nextId, Number = "3002", BlobId = nextBlob, PendingProcess = true });
            await db.SaveChangesAsync();
            var blobs = scope.ServiceProvider.GetRequiredService<BlobStorage>();
            // The first gives two phones in one field, longer than the stored phone, so its save fails.
            await blobs.PutStringAsync(Melsano.AmpliaRegNg.Site.Classes.BlobStorageFolders.SafOccurence, failingBlob, Newtonsoft.Json.JsonConvert.SerializeObject(reply("(61) 99555-5555 / (61) 3333-4444")));
            await blobs.PutStringAsync(Melsano.AmpliaRegNg.Site.Classes.BlobStorageFolders.SafOccurence, nextBlob, Newtonsoft.Json.JsonConvert.SerializeObject(reply("(61) 99555-5555")));
            await scope.ServiceProvider.GetRequiredService<Melsano.AmpliaRegNg.Site.Services.SafCache>().RefreshAsync(CancellationToken.None);
            // One run covers both occurrences; the failed save of the first must not stop the
            // second.
            await scope.ServiceProvider.GetRequiredService<Melsano.AmpliaRegNg.Site.Jobs.ISafOccurrencesProcessJob>().RunAsync(Hangfire.JobCancellationToken.Null);
        }

        using var check = host.Services.CreateScope();
        var occurrences = await check.ServiceProvider.GetRequiredService<AppDbContext>().SafOccurrences.Include(o => o.Features).OrderBy(o => o.Id).ToListAsync();
        // The failing one stays pending with its one earlier feature and no phone; the next is no
        // longer pending, with one feature from option 11 and the normalized phone.
        Assert.Equal([(true, 1, null), (false, 1, "+5561995555555")], occurrences.Select(o => (o.PendingProcess, o.Features.Count, o.Phone)));
    }

    [Fact]
    public async Task Roles_AnAgentValidatesOnlyOnItsAuthorizedDevice_AuthorityAdministrationOnlyOnTheCertificationAuthority()
    {
        using var scope = host.Services.CreateScope();
        var roles = scope.ServiceProvider.GetRequiredService<RoleAuthorizationService>();
        // The certification authority of the seeded registration authority, used as a second
        // subscription.
        var caId = (await scope.ServiceProvider.GetRequiredService<AppDbContext>().RegistrationAuthorities.SingleAsync()).CertificationAuthorityId;
        // A principal holding just one role on one subscription.
        ClaimsPrincipal holding(Roles role, Guid subscription)
        {
            var user = new ClaimsPrincipal(new ClaimsIdentity("tests"));
            user.SetRole(subscription, role);
            return user;
        }

        var agent = holding(Roles.ValidationAgent, raId);
        // Without the device claims the agent has OrderSelfValidate but not PE_Validacao.
        var before = roles.GetSubscriptionPermissions(agent, new SubscriptionSpecifier(raId)).ToList();
        agent.SetAuthorizedDevice(Guid.NewGuid(), raId);
        agent.SetAuthorizedBiometricsClaim(Guid.NewGuid());
        agent.SetAuthorizedCertificateClaim(Guid.NewGuid());
        // With the device, biometrics and certificate claims set, PE_Validacao is granted and
        // PE_Confirmacao still is not.
        var onDevice = roles.GetSubscriptionPermissions(agent, new SubscriptionSpecifier(raId)).ToList();

        Assert.DoesNotContain(Permissions.PE_Validacao, before);
        Assert.Contains(Permissions.OrderSelfValidate, before);
        Assert.Contains(Permissions.PE_Validacao, onDevice);
        Assert.DoesNotContain(Permissions.PE_Confirmacao, onDevice);
        // The Coordinator role grants certificate type administration on the certification
        // authority's subscription, not on the registration authority's.
        Assert.Contains(Permissions.CERTIFICATE_TYPE_ADMINISTER, roles.GetSubscriptionPermissions(holding(Roles.Coordinator, caId), new SubscriptionSpecifier(caId)));
        Assert.DoesNotContain(Permissions.CERTIFICATE_TYPE_ADMINISTER, roles.GetSubscriptionPermissions(holding(Roles.Coordinator, raId), new SubscriptionSpecifier(raId)));
        // The certification authority's coordinator administers its registration authorities' agents too.
        Assert.Contains(Permissions.AddRAGA, roles.GetSubscriptionPermissions(holding(Roles.Coordinator, caId), new SubscriptionSpecifier(raId)));
    }
}
