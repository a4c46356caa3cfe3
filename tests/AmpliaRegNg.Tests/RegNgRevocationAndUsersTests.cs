/*
 * Serves the site against two local servers: AmpliaCertificates, which revokes only certificates
 * registered as issued, and a GrantIdServer holding invitations and users. Setup seeds the Brazil
 * authorities and stores an asset named pdf-background.png in blob storage. Orders are created
 * over HTTP by orderAsync and then edited directly as an entity, so a test can put an order in any
 * state. Agent-side tests skip HTTP: scopeOf builds a scope whose HttpContext carries a general
 * manager role, the subscription and the agent. orders then builds an OrdersController on that
 * scope, so its actions can be called as methods.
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
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.TestHost;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json.Linq;
using StandIns;

namespace AmpliaRegNg.Tests;

/// <summary>
/// Certificate revocation (the agent's signed letter, the holder's public request), the agent's open validation
/// orders and user creation through Grant ID invitations, on the served site with the Grant ID stand-in and an
/// Amplia CA certificate store.
/// </summary>
[Collection(RegNgSite.Collection)]
public class RegNgRevocationAndUsersTests : IAsyncLifetime
{
    /// <summary>
    /// Issued is filled by the tests before a revocation. Revoked records what the site asked to
    /// revoke, and the test compares it afterwards.
    /// </summary>
    readonly AmpliaCertificates amplia = new();
    readonly GrantIdServer grantId = new("regng", "regng-secret", new());
    IHost host = null!;
    HttpClient http = null!;
    Guid raId, typeId;
    static readonly System.Text.Json.JsonSerializerOptions json = new(System.Text.Json.JsonSerializerDefaults.Web) { Converters = { new System.Text.Json.Serialization.JsonStringEnumConverter() } };

    /// <summary>The Amplia CA's certificate revocation (DELETE api/certificates/{id}): it revokes the certificates it issued.</summary>
    sealed class AmpliaCertificates : StandInServer
    {
        public HashSet<Guid> Issued { get; } = new();
        public HashSet<Guid> Revoked { get; } = new();
        /// <summary>
        /// Only a DELETE on /api/certificates/{guid} whose id is in Issued succeeds, with an empty
        /// JSON object. Anything else, including a well-formed id never issued, gets a 404 with
        /// code CertificateNotFound.
        /// </summary>
        protected override Answer Respond(HttpListenerRequest request, byte[] body)
        {
            var path = request.Url!.AbsolutePath;
            // The id is the rest of the path after the prefix. An extra segment such as
            // "/api/certificates/{id}/x" fails Guid.TryParse and falls through to the 404.
            if (request.HttpMethod == "DELETE" && path.StartsWith("/api/certificates/") && Guid.TryParse(path["/api/certificates/".Length..], out var id) && Issued.Contains(id))
            {
                // Revoked is a set, so revoking the same id twice still leaves one entry.
                Revoked.Add(id);
                return Json(200, new JObject());
            }
            return Json(404, new JObject { ["code"] = "CertificateNotFound", ["message"] = "Certificate not found" });
        }
    }

    public async Task InitializeAsync()
    {
        // The first two overrides point the site's CA endpoint at the local server with key
        // "regng". The GrantId overrides enable it against the GrantIdServer, with the app id and
        // secret the server was constructed with.
        host = await RegNgSite.ServeAsync($"--Amplia:Endpoint={amplia.Url}", "--Amplia:ApiKey=regng",
            "--GrantId:Enabled=true", $"--GrantId:AuthServerUri={grantId.Url}", "--GrantId:ResourceOwnerPasswordAppId=regng", "--GrantId:ResourceOwnerPasswordAppSecret=regng-secret");
        http = host.GetTestClient();
        using var scope = host.Services.CreateScope();
        (raId, typeId) = await RegNgSite.SeedBrazilAuthoritiesAsync(scope.ServiceProvider);
        // The asset goes into the Assets folder before any test runs, so it is present when a
        // revocation letter is generated.
        await scope.ServiceProvider.GetRequiredService<BlobStorage>().PutAsync(BlobStorageFolders.Assets, "pdf-background.png",
            Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4//8/AAX+Av4N70a4AAAAAElFTkSuQmCC"));
    }

    public async Task DisposeAsync()
    {
        await RegNgSite.StopAsync(host);
        amplia.Dispose();
        grantId.Dispose();
    }

    /// <summary>
    /// A null apiKey sends the request anonymously, with neither header. A null body sends no
    /// content at all.
    /// </summary>
    async Task<HttpResponseMessage> sendAsync(string? apiKey, HttpMethod method, string path, object? body = null)
    {
        var request = new HttpRequestMessage(method, path) { Content = body == null ? null : JsonContent.Create(body) };
        if (apiKey != null)
        {
            request.Headers.Add("X-Api-Key", apiKey);
            request.Headers.Add("X-Subscription", raId.ToString());
        }
        return await http.SendAsync(request);
    }

    /// <summary>A Brazil order created by the sales application, then set as the given step leaves it.</summary>
    async Task<string> orderAsync(Action<Order, IDataProtectionProvider> set)
    {
        var created = await sendAsync(await RegNgSite.ApplicationKeyAsync(host, raId, Roles.ElectronicRegistrationAuthority), HttpMethod.Post, "api/brazil/orders", new OrderCreateRequest<BrazilOrderCreateParameters>
        {
            RegistrationAuthority = new AuthorityReference { Id = raId },
            CertificateType = new CertificateTypeReference { Id = typeId }, IssueType = IssueTypes.Presential, Validity = new PeriodModel { Years = 1 },
            Parameters = new BrazilOrderCreateParameters { Cpf = "12345678909", Name = "FULANO DE TAL", BirthDate = "1980-01-02" },
            Contact = new Melsano.AmpliaRegNg.Api.Contact.ContactData { EmailAddress = "fulano@example.com", Phone = "+5561955555555" },
        });
        var number = (await created.Content.ReadFromJsonAsync<OrderCreateResponse>())!.Number;
        using var scope = host.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
        set(await db.Orders.SingleAsync(o => o.Number == number), scope.ServiceProvider.GetRequiredService<IDataProtectionProvider>());
        await db.SaveChangesAsync();
        return number;
    }

    /// <summary>As the issuance leaves an order: issued, its certificate at Amplia, the issue keys its holder was sent.</summary>
    Task<string> issuedOrderAsync(Guid certificateId) => orderAsync((order, protector) =>
    {
        amplia.Issued.Add(certificateId);
        (order.Status, order.AmpliaCertificateId) = (OrderStatus.Issued, certificateId);
        order.SetIssueKey1(protector, "1234");
        order.SetIssueKey2(protector, "5678");
    });

    /// <summary>
    /// The caller owns and disposes the returned scope. The identity has an authentication type, so
    /// it counts as authenticated. Setting it on IHttpContextAccessor makes every service resolved
    /// from this scope see this role, subscription and agent.
    /// </summary>
    IServiceScope scopeOf(User user)
    {
        var scope = host.Services.CreateScope();
        var context = new Microsoft.AspNetCore.Http.DefaultHttpContext { RequestServices = scope.ServiceProvider, User = new System.Security.Claims.ClaimsPrincipal(new System.Security.Claims.ClaimsIdentity("tests")) };
        Melsano.Spa.Engine.Authentication.ClaimsPrincipalExtensions.SetRole(context.User, raId, Roles.GeneralManager);
        Melsano.Spa.Engine.EngineHttpContextExtensions.SetRequestSubscription(context, new Melsano.Spa.Engine.SubscriptionSpecifier(raId));
        Melsano.Spa.Engine.EngineHttpContextExtensions.SetAgent(context, user);
        scope.ServiceProvider.GetRequiredService<Microsoft.AspNetCore.Http.IHttpContextAccessor>().HttpContext = context;
        return scope;
    }

    /// <summary>
    /// ActivatorUtilities fills the constructor from the scope's services. ControllerContext is
    /// given the scope's own HttpContext, so the actions see the same user as those services.
    /// </summary>
    Melsano.AmpliaRegNg.Site.Controllers.OrdersController orders(IServiceScope scope)
    {
        var controller = ActivatorUtilities.CreateInstance<Melsano.AmpliaRegNg.Site.Controllers.OrdersController>(scope.ServiceProvider);
        controller.ControllerContext = new Microsoft.AspNetCore.Mvc.ControllerContext { HttpContext = scope.ServiceProvider.GetRequiredService<Microsoft.AspNetCore.Http.IHttpContextAccessor>().HttpContext! };
        return controller;
    }

    /// <summary>
    /// The manager is saved before use because scopeOf and the controller refer to it as the agent.
    /// Its Identifier is one that the users test also invites, so its rows could share the database
    /// with that test.
    /// </summary>
    async Task<User> managerAsync()
    {
        var manager = new User { Id = Guid.NewGuid(), Name = "Manager", Subject = "sub-manager", EmailAddress = "manager@example.com", Identifier = "52998224725" };
        using var scope = host.Services.CreateScope();
        scope.ServiceProvider.GetRequiredService<AppDbContext>().Add(manager);
        await scope.ServiceProvider.GetRequiredService<AppDbContext>().SaveChangesAsync();
        return manager;
    }

    [Fact]
    public async Task PublicRevocation_TheHolderWithItsIssueKeysGetsItsRequestLetter_ItsCompletionRevokesTheCertificateAtAmplia()
    {
        var certificateId = Guid.NewGuid();
        var number = await issuedOrderAsync(certificateId);
        // Every start sends IssueKey1 "1234" and only varies the second key. The test runs
        // anonymously with the captcha set to "-".
        async Task<StartRevocationResponse> startAsync(string issueKey2) => (await (await sendAsync(null, HttpMethod.Post, "api/orders/public/revocation",
            new PublicStartRevocationRequest { OrderNumber = number, IssueKey1 = "1234", IssueKey2 = issueKey2, Captcha = "-" })).Content.ReadFromJsonAsync<StartRevocationResponse>(json))!;

        // The order of steps matters: a wrong key first, then the right one, the letter, the
        // completion, and a final start that must find the certificate already revoked.
        var wrong = await startAsync("0000");
        var started = await startAsync("5678");
        var letter = await http.GetAsync(started.RevocationRequestLetterUrl);
        var completed = await sendAsync(null, HttpMethod.Post, "api/orders/public/revocation/complete", new CompleteRevocationRequest { State = started.State });
        var again = await startAsync("5678");

        Assert.Equal(StartRevocationFailures.AuthenticationFailed, wrong.Failure);
        Assert.Null(started.Failure);
        // The first four bytes of the letter are the PDF header.
        Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString((await letter.Content.ReadAsByteArrayAsync()).Take(4).ToArray()));
        Assert.Equal(HttpStatusCode.OK, completed.StatusCode);
        // Only the issued certificate was revoked, exactly once.
        Assert.Equal([certificateId], amplia.Revoked);
        Assert.Equal(StartRevocationFailures.AlreadyRevoked, again.Failure);
        using var scope = host.Services.CreateScope();
        var order = await scope.ServiceProvider.GetRequiredService<AppDbContext>().Orders.SingleAsync(o => o.Number == number);
        Assert.Equal(OrderStatus.Revoked, order.Status);
        Assert.NotNull(order.RevocationDocumentStorageId);
    }

    [Fact]
    public async Task AgentRevocation_ItsLetterSignatureStopsAtTheSdkLicence_AnOrderNotIssuedIsRefused()
    {
        var issued = await issuedOrderAsync(Guid.NewGuid());
        var waiting = await orderAsync((_, _) => { });
        var manager = await managerAsync();
        // A self-signed 2048-bit RSA certificate valid for one day. Its DER bytes are passed as
        // the agent's certificate.
        using var key = RSA.Create(2048);
        var certificate = new CertificateRequest("CN=Manager", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1).CreateSelfSigned(DateTimeOffset.UtcNow, DateTimeOffset.UtcNow.AddDays(1)).RawData;
        async Task<StartAgentRevocationResponse> startAsync(string number)
        {
            using var scope = scopeOf(manager);
            return await orders(scope).StartAgentRevocationOrder(number, new StartAgentRevocationRequest { Reason = OrderRevocationReasons.RequestedBySubject, Description = "the holder asked", AgentCertificate = certificate });
        }

        // The order left in its created state is refused with an ApiException before any letter is
        // made.
        var refused = await Assert.ThrowsAsync<ApiException>(() => startAsync(waiting));
        // The letter is generated, then its signature starts by decoding the agent's certificate with the PKI SDK.
        var stopped = await Assert.ThrowsAnyAsync<Exception>(() => startAsync(issued));

        Assert.Equal(ErrorCodes.InvalidOrderStatus, refused.ErrorCode);
        // The licence exception may come straight out of the call or be wrapped once. The
        // assertion message shows the full exception.
        Assert.True(stopped is Melsano.Pki.LicenseException || stopped.InnerException is Melsano.Pki.LicenseException, stopped.ToString());
    }

    [Fact]
    public async Task OpenOrders_TheAgentSeesTheOrdersWaitingForAnAgentAndTheOnesItValidates()
    {
        var manager = await managerAsync();
        var waiting = await orderAsync((_, _) => { });
        // Three orders are set up. One still awaits an agent, one is pending validation by this
        // manager, and one is issued, which must show in neither list.
        var mine = await orderAsync((order, _) => (order.Status, order.ValidationAgentId) = (OrderStatus.PendingValidation, manager.Id));
        await orderAsync((order, _) => order.Status = OrderStatus.Issued);
        async Task<IEnumerable<string>> openAsync(OpenOrderQueryType type)
        {
            using var scope = scopeOf(manager);
            // BusinessService is initialized with the manager and subscription before the
            // controller action runs in the same scope.
            await scope.ServiceProvider.GetRequiredService<Melsano.AmpliaRegNg.Site.Business.BusinessService>().InitializeAsync(manager, new Melsano.Spa.Engine.SubscriptionSpecifier(raId));
            // A limit of 10 exceeds the three orders, so no page is cut short. The final false is
            // passed through as the action's third argument.
            return (await orders(scope).GetOpenOrders(new Melsano.Spa.Api.PaginatedSearchParams { Limit = 10 }, type, false)).Items.Select(o => o.Number);
        }

        // ToBeValidated lists only the order waiting for an agent, and CurrentValidation lists
        // only the one assigned to this manager.
        Assert.Equal([waiting], await openAsync(OpenOrderQueryType.ToBeValidated));
        Assert.Equal([mine], await openAsync(OpenOrderQueryType.CurrentValidation));
    }

    [Fact]
    public async Task CreateUser_AnInvitedIdentifierGetsItsGrantIdUser_ARegisteredOneIsLinked_AnUnknownOneIsRefused()
    {
        // 52998224725 has a pending invitation under subject sub-bia and 11144477735 is an
        // existing user, while 39053344705 is known to neither.
        grantId.Invite("sub-bia", "52998224725", "bia@example.com");
        grantId.AddUser("sub-caio", "11144477735", "Caio", "caio@example.com");
        var coordinator = await RegNgSite.ApplicationKeyAsync(host, raId, Roles.Coordinator);
        Task<HttpResponseMessage> createAsync(string identifier, string name) => sendAsync(coordinator, HttpMethod.Post, "api/v2/users",
            new Melsano.AmpliaRegNg.Api.Users.CreateUserRequest { Identifier = identifier, Name = name, BirthDate = new DateTime(1980, 1, 2) });

        var invited = await createAsync("52998224725", "Bia");
        var registered = await createAsync("11144477735", "Caio");
        var unknown = await createAsync("39053344705", "Davi");

        Assert.Equal(HttpStatusCode.OK, invited.StatusCode);
        Assert.Equal(HttpStatusCode.OK, registered.StatusCode);
        Assert.NotEqual(HttpStatusCode.OK, unknown.StatusCode);
        // The failure body names the error code UserNotFoundInGrantId.
        Assert.Contains(nameof(ErrorCodes.UserNotFoundInGrantId), await unknown.Content.ReadAsStringAsync());
        // The invitation was accepted: its user holds its id and the name given.
        Assert.Contains(grantId.Users, u => (string?)u["id"] == "sub-bia" && (string?)u["name"] == "Bia");
        using var scope = host.Services.CreateScope();
        // Users with an identifier are keyed by it, mapped to their subject and e-mail address, so
        // each expected user can be looked up directly.
        var users = await scope.ServiceProvider.GetRequiredService<AppDbContext>().Users.Where(u => u.Identifier != null).ToDictionaryAsync(u => u.Identifier, u => (u.Subject, u.EmailAddress));
        Assert.Equal(("sub-bia", "bia@example.com"), users["52998224725"]);
        Assert.Equal(("sub-caio", "caio@example.com"), users["11144477735"]);
        Assert.False(users.ContainsKey("39053344705"));
    }
}
