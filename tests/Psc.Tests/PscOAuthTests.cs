/*
 * Exercises the site's OAuth relying-party features inside the test host: client registration and
 * discovery, client maintenance, the authorization-code flow with user consent, PSC application
 * administration and the routes that need certified tokens. Most tests call controllers directly
 * through controller(scope, user) and open a new service scope per simulated request.
 * TheSitesOwnTokensReachTheirRoutes instead goes over HTTP, which is why Served is true. Amplia is
 * replaced by a fake that records each called member name and answers every call with a managed
 * certificate. Authorization requests are started by startAuthorizeFlowAsync, approved with a
 * usage session from pairedUserWithUsageSessionAsync, and consumed once when the flow completes.
 */
using System.Security.Claims;
using Melsano.Psc.Api;
using Melsano.Psc.Api.OAuthClients;
using Melsano.Psc.Api.Certificates;
using Melsano.Psc.Site;
using Melsano.Spa.Api;
using Melsano.Psc.Site.Business;
using Melsano.Psc.Site.Classes;
using Melsano.Psc.Site.Controllers;
using Melsano.Psc.Site.Entities;
using Melsano.Spa.Engine;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Melsano.Psc.Api.PscApplication;
using Melsano.Psc.Api.AuthorizationRequest;
using Melsano.Psc.Site.Business.Repositories;
using Microsoft.AspNetCore.WebUtilities;
using OpenIddict.Abstractions;
using OpenIddict.Server;
using OpenIddict.Server.AspNetCore;

namespace Psc.Tests;

/// <summary>
/// The relying-party OAuth jobs, behind the licence check.
/// </summary>
public sealed class PscOAuthTests : PscHostTests
{
    /// <summary>
    /// Names of the members called on the fake, in call order; a test clears the list before the
    /// step it checks.
    /// </summary>
    private readonly List<string> amplia = new();

    // Served, so the site's tokens are issued and used over HTTP.
    protected override bool Served => true;

    // Amplia keeps the certificates and signs with their keys.
    protected override void ConfigureOutsideServices(IServiceCollection services) =>
        services.AddScoped(_ => Fake<Melsano.Amplia.Client.CertificateManagement.IAmpliaCertificateManagementService>.Create((m, a) =>
        {
            amplia.Add(m.Name);
            // Every member gets the same kind of answer: a certificate whose id is the first
            // argument and whose content is two fixed bytes, whatever was asked.
            return Task.FromResult(AmpliaAnswer.Of<Melsano.Amplia.Client.CertificateManagement.ManagedCertificate>(
                new Melsano.Amplia.Api.ManagedCertificates.ManagedCertificateModel { Id = (Guid)a[0]!, CertificateContent = new byte[] { 0x30, 0x00 } }));
        }));

    /// <summary>
    /// Registers a confidential client with two redirect URIs through the controller. The first URI
    /// is where a later test expects denials to go.
    /// </summary>
    private async Task<NewClientWithoutCertificateModel> registerAsync()
    {
        using var scope = host.Services.CreateScope();
        return await controller<OAuthController>(scope).CreateClientWithoutCertificate(new NewClientWithoutCertificateData
        {
            Name = "Relying party", Comments = "test", Email = "rp@example.com",
            RedirectURIs = new() { new Uri("https://rp.example.com/callback"), new Uri("https://rp.example.com/other") },
        });
    }

    [Fact]
    public async Task ClientRegistersIsDiscoveredAndGetsClientCredentialsClaims()
    {
        var created = await registerAsync();
        // A client registered without a certificate gets a generated secret.
        Assert.False(string.IsNullOrEmpty(created.ClientSecret));

        using var scope = host.Services.CreateScope();
        var discovered = await controller<ClientsController>(scope).ClientDiscovery(created.ClientId);
        // Discovery of the registered id reports its display name with Success, while an unknown
        // id reports NotFound instead of throwing.
        Assert.Equal(("Relying party", DiscoveryStatus.Success.GetCode()), (discovered.DisplayName, discovered.Status));
        Assert.Equal(DiscoveryStatus.NotFound.GetCode(), (await controller<ClientsController>(scope).ClientDiscovery(Guid.NewGuid().ToString())).Status);

        // A client-credentials principal carries the client id as subject and ApiClient as agent
        // type.
        var principal = await scope.ServiceProvider.GetRequiredService<OAuthService>().GetClientCredentialsClaimsPrincipalAsync(created.ClientId);
        Assert.Equal(created.ClientId, principal.GetSubject());
        Assert.Equal(AgentTypes.ApiClient, principal.GetAgentType());
    }

    [Fact]
    public async Task ClientMaintenanceNeedsAnUncertifiedTokenForTheSameClient()
    {
        var created = await registerAsync();
        using var scope = host.Services.CreateScope();
        // Builds the principal of a token issued to this client with the given agent type, without
        // going through OpenIddict.
        ClaimsPrincipal token(AgentTypes agentType)
        {
            var identity = new ClaimsIdentity("test");
            identity.SetSubject(created.ClientId);
            identity.SetAgentType(agentType);
            return new ClaimsPrincipal(identity);
        }
        var data = new ClientMaintenanceData { ClientId = created.ClientId, RedirectURIs = new() { new Uri("https://rp.example.com/new") } };

        // A certified token is refused for maintenance even though its client id matches.
        var ex = await Assert.ThrowsAsync<ApiException>(() => controller<OAuthController>(scope, token(AgentTypes.Certified)).UpdateClient(data));
        Assert.Equal(ErrorCodes.RequiredAgentTypeWasNotMet, ex.ErrorCode);

        // With the right agent type, a different client id is refused, so both the agent-type
        // check and the client-id check apply.
        data.ClientId = Guid.NewGuid().ToString();
        ex = await Assert.ThrowsAsync<ApiException>(() => controller<OAuthController>(scope, token(AgentTypes.Uncertified)).UpdateClient(data));
        Assert.Equal(ErrorCodes.RequestClientIdDoesNotMatchRetrievedClientId, ex.ErrorCode);
    }

    [Fact]
    public async Task AuthorizeFlowDenialGoesToTheFirstRegisteredUriAndAnUnknownConsentIsRejected()
    {
        var created = await registerAsync();
        using var scope = host.Services.CreateScope();
        var oauth = scope.ServiceProvider.GetRequiredService<OAuthService>();

        // A denial goes to the first registered redirect URI, with error=user_denied and the
        // caller's state appended.
        var denial = await oauth.GetDenialRedirectUrlAsync(new OpenIddictRequest { ClientId = created.ClientId, State = "s1" });
        Assert.StartsWith("https://rp.example.com/callback", denial);
        Assert.Contains("error=user_denied&state=s1", denial);

        // An unknown consent id is reported as a validation error on rid, not as an ApiException.
        var ex = await Assert.ThrowsAsync<ModelValidationException>(() => oauth.GetAuthorizationClaimsPrincipalAsync(created.ClientId, Guid.NewGuid().ToString()));
        Assert.Contains("rid", ex.Errors.Keys);
    }

    [Fact]
    public async Task UserDiscoveryNeedsClientCredentialsAndFindsCertificatesByTheNormalisedCpf()
    {
        var client = await registerAsync();
        using var scope = host.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
        // Adds one certificate through newCertificate, which the CPF lookup below is expected to
        // find.
        db.Certificates.Add(newCertificate());
        await db.SaveChangesAsync();
        UserCertificatesDiscoveryData data(string cpf, string secret) => new() { ClientId = client.ClientId, ClientSecret = secret, IdentifierType = IdentifierTypes.Cpf, Identifier = cpf };

        // The CPF is sent formatted with dots and a dash; finding the single slot shows that it is
        // normalised before the lookup.
        var found = await controller<OAuthController>(scope).UserDiscovery(data("529.982.247-25", client.ClientSecret));
        Assert.Equal(DiscoveryStatus.Success.GetCode(), found.Status);
        Assert.Single(found.Slots);

        // A wrong secret fails with the client-credentials error code even though the CPF is
        // valid.
        var ex = await Assert.ThrowsAsync<ApiException>(() => controller<OAuthController>(scope).UserDiscovery(data("529.982.247-25", "wrong")));
        Assert.Equal(ErrorCodes.InvalidApplicationClientIdOrSecret, ex.ErrorCode);
        // With the right secret, a CPF the site rejects gives a validation error keyed on
        // identifier.
        var invalid = await Assert.ThrowsAsync<ModelValidationException>(() => controller<OAuthController>(scope).UserDiscovery(data("123.456.789-00", client.ClientSecret)));
        Assert.Contains("identifier", invalid.Errors.Keys);
    }

    // The relying party sends the user's browser to v0/oauth/authorize; OpenIddict has parsed the request.
    private async Task<Guid> startAuthorizeFlowAsync(string clientId, string scope = null)
    {
        // Its own service scope, so the kept authorization request is stored by the time the
        // method returns and is read by later scopes.
        using var serviceScope = host.Services.CreateScope();
        var oauth = controller<OAuthController>(serviceScope);
        var request = new OpenIddictRequest
        {
            ClientId = clientId, RedirectUri = "https://rp.example.com/callback", ResponseType = "code",
            State = "s2", CodeChallenge = "challenge", CodeChallengeMethod = "S256", Scope = scope,
        };
        // OpenIddict's server middleware normally places the parsed request in this feature; the
        // test sets it on the controller's HttpContext by hand.
        oauth.HttpContext.Features.Set(new OpenIddictServerAspNetCoreFeature { Transaction = new OpenIddictServerTransaction { Request = request } });

        // The start answers with a local redirect to the authorization page, carrying the new
        // request id as its rid query parameter.
        var redirect = Assert.IsType<LocalRedirectResult>(await oauth.StartAuthorizeFlow(null, minimalPage: true));
        // The redirect URL is relative, so it is resolved against an arbitrary absolute base only
        // to make its query parseable.
        return Guid.Parse(QueryHelpers.ParseQuery(new Uri(new Uri("https://psc.example.com"), redirect.Url).Query)["rid"]!);
    }

    [Fact]
    public async Task AuthorizeFlowStartKeepsTheRequestForThePageUnderAFreshId()
    {
        var client = await registerAsync();
        var rid = await startAuthorizeFlowAsync(client.ClientId);
        using var scope = host.Services.CreateScope();
        var authorizations = controller<AuthorizationsController>(scope);
        // A freshly started request is Pending, and its OAuth parameters are kept under rid for
        // the page to read back.
        Assert.Equal(AuthorizationRequestStatus.Pending, (await authorizations.CheckAuthorization(rid)).Status);
        var kept = await authorizations.GetAuthorizationRequestOAuthParamsV1(rid);
        Assert.Equal((client.ClientId, "s2", "challenge"), (kept.ClientId, kept.State, kept.CodeChallenge));
        // An id that was never issued reports NotFound.
        Assert.Equal(AuthorizationRequestStatus.NotFound, (await authorizations.CheckAuthorization(Guid.NewGuid())).Status);
    }

    [Fact]
    public async Task AdminCreatesPscApplicationsAndRenewsTheirSecret()
    {
        // One scope a request, as the site serves them (model errors are kept per request).
        async Task<T> call<T>(Func<PscApplicationsController, Task<T>> action)
        {
            using var scope = host.Services.CreateScope();
            return await action(controller<PscApplicationsController>(scope));
        }
        // Builds a create request; when no URIs are given, RedirectURIs is an empty list.
        PscApplicationBaseRequest request(bool isPublic, params string[] uris) => new()
        {
            Name = "App", Comments = "c", Email = "app@example.com", IsPublic = isPublic, RedirectURIs = uris.Select(u => new Uri(u)).ToList(),
        };

        // A confidential application with no redirect URI fails validation on RedirectURIs.
        var invalid = await Assert.ThrowsAsync<ModelValidationException>(() => call(a => a.Create(request(false))));
        Assert.Contains(nameof(PscApplicationBaseRequest.RedirectURIs), invalid.Errors.Keys);
        // A public application with no URIs is accepted and gets no secret.
        Assert.Null((await call(a => a.Create(request(true)))).Secret);

        var created = await call(a => a.Create(request(false, "https://app.example.com/cb")));
        var clientId = (await call(a => a.Get(created.Id))).ClientId;
        // Renewal returns a new secret, and the checks below expect the old secret to stop working
        // at once.
        var renewed = await call(a => a.GenerateNewSecret(created.Id));
        using var scope = host.Services.CreateScope();
        var repository = scope.ServiceProvider.GetRequiredService<PscApplicationRepository>();
        Assert.False(await repository.ValidateClientCredentialsAsync(clientId, created.Secret));
        Assert.True(await repository.ValidateClientCredentialsAsync(clientId, renewed.Secret));
    }

    /// <summary>
    /// Stores a user, an A3 certificate and their pairing, then opens a five-minute usage session
    /// over that certificate's Amplia session. The returned session string is what the user gives
    /// as consent.
    /// </summary>
    private async Task<(User, Certificate, string usageSession)> pairedUserWithUsageSessionAsync()
    {
        var user = await addAsync(new User { Id = Guid.NewGuid(), Name = "Maria", Subject = "sub-maria", EmailAddress = "maria@example.com" });
        var certificate = await addAsync(newCertificate(certificateType: "A3"));
        await addAsync(new PairedUser { Id = Guid.NewGuid(), UserId = user.Id, CertificateId = certificate.Id, DatePaired = DateTimeOffset.UtcNow });
        using var scope = host.Services.CreateScope();
        // The app's certificate usage session, opened with the user's OTP and PIN (no device: a web sign-in).
        var session = await scope.ServiceProvider.GetRequiredService<Melsano.Psc.Site.Services.CertificateUsageSessionService>()
            .CreateAsync(new Melsano.Amplia.Client.ManagedCertificateSession { State = "amplia" }, TimeSpan.FromMinutes(5), certificate.ManagedCertificateId, null, user.Subject);
        return (user, certificate, session);
    }

    [Fact]
    public async Task ApprovedAuthorizationBecomesTheCodeFlowPrincipalOnceAndADenialDropsTheRequest()
    {
        var client = await registerAsync();
        var (user, certificate, session) = await pairedUserWithUsageSessionAsync();
        // Two requests from the same client: the one asking for single_signature will be approved,
        // and the one with no scope will be denied.
        var approved = await startAuthorizeFlowAsync(client.ClientId, "single_signature");
        var denied = await startAuthorizeFlowAsync(client.ClientId);
        async Task<AuthorizationRequestStatus> status(Guid rid)
        {
            using var scope = host.Services.CreateScope();
            return (await controller<AuthorizationsController>(scope).CheckAuthorization(rid)).Status;
        }

        // Approval and denial each run in their own scope as the signed-in user, as separate
        // requests would.
        using (var scope = host.Services.CreateScope())
            await (await controller<AuthorizationsController>(scope, user)).CreateAuthorization(approved, new ConsentData { CertificateUsageSession = session });
        using (var scope = host.Services.CreateScope())
            await (await controller<AuthorizationsController>(scope, user)).DenyAuthorization(denied);
        // After approval the request is Approved, while the denial removes its request, so that
        // status becomes NotFound.
        Assert.Equal((AuthorizationRequestStatus.Approved, AuthorizationRequestStatus.NotFound), (await status(approved), await status(denied)));

        using (var scope = host.Services.CreateScope())
        {
            // The direct grant's completion hands the approved consent to OpenIddict as the principal.
            var authorizations = await controller<AuthorizationsController>(scope, user);
            // The engine's post-authentication middleware names the request's agent.
            scope.ServiceProvider.GetRequiredService<IHttpContextAccessor>().HttpContext = authorizations.HttpContext;
            // The agent is set by hand because no middleware runs for a controller built directly.
            authorizations.HttpContext.SetAgent(user);
            // Completion looks up the approved consent by rid for this client and answers with a
            // SignInResult whose principal goes to OpenIddict.
            var completion = await authorizations.CompleteDirectAuthorizationFlow(approved, client.ClientId, "direct");
            var principal = Assert.IsType<Microsoft.AspNetCore.Mvc.SignInResult>(completion).Principal;
            // The principal names the user's subject, the approved certificate's id and the
            // single_signature scope requested at the start.
            Assert.Equal(("sub-maria", certificate.Id, Scopes.SingleSignature), (principal.GetSubject(), OAuthClaims.GetCertificateId(principal), OAuthClaims.GetScope(principal)));
            // The Amplia session given at consent travels serialized in the principal and comes
            // back with its state intact.
            Assert.Equal("amplia", Melsano.Amplia.Client.ApiSession.Deserialize<Melsano.Amplia.Client.ManagedCertificateSession>(OAuthClaims.GetManagedCertificateSession(principal)).State);
        }
        // The Amplia session was handed over once; the usage session is gone too.
        using (var scope = host.Services.CreateScope())
        {
            // Completion consumed the consent, so looking up the same rid again throws.
            await Assert.ThrowsAsync<ApiException>(() => scope.ServiceProvider.GetRequiredService<OAuthService>().GetAuthorizationClaimsPrincipalAsync(client.ClientId, approved.ToString()));
            // Giving the same usage session again fails as InvalidTicket, so completion consumed
            // the session too.
            var reused = await Assert.ThrowsAsync<ApiException>(async () => await (await controller<AuthorizationsController>(scope, user)).CreateAuthorization(approved, new ConsentData { CertificateUsageSession = session }));
            Assert.Equal(ErrorCodes.InvalidTicket, reused.ErrorCode);
        }
    }

    [Fact]
    public async Task TheSitesOwnTokensReachTheirRoutes()
    {
        // An HTTP client to the served host, acting as the relying party.
        var rp = http();
        async Task<System.Text.Json.Nodes.JsonNode> json(HttpResponseMessage response)
        {
            var body = await response.Content.ReadAsStringAsync();
            // The body goes into the assertion message, so a failing status shows the server's
            // answer.
            Assert.True(response.IsSuccessStatusCode, body);
            return System.Text.Json.Nodes.JsonNode.Parse(body)!;
        }
        async Task<HttpResponseMessage> discovery(string token)
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, "v0/oauth/certificate-discovery");
            request.Headers.Authorization = new("Bearer", token);
            return await rp.SendAsync(request);
        }
        // Registration over HTTP posts JSON with snake_case property names; the answer carries the
        // new client_id and client_secret.
        var client = await json(await rp.PostAsync("v0/oauth/application", System.Net.Http.Json.JsonContent.Create(new
        {
            name = "Relying party", comments = "test", email = "rp@example.com", redirect_uris = new[] { "https://rp.example.com/callback" },
        })));
        string id = (string)client["client_id"]!, secret = (string)client["client_secret"]!;
        // Posts a form to a token endpoint with this client's credentials added to it, and returns
        // the access_token of the answer.
        async Task<string> token(string endpoint, Dictionary<string, string> form)
        {
            form["client_id"] = id;
            form["client_secret"] = secret;
            return (string)(await json(await rp.PostAsync(endpoint, new FormUrlEncodedContent(form))))["access_token"]!;
        }

        // A client-credentials token names no certificate: its discovery finds none. Without a token: 401.
        var clientToken = await token("v0/oauth/client_token", new() { ["grant_type"] = "client_credentials" });
        Assert.Equal("not_found", (string)(await json(await discovery(clientToken)))["status"]!);
        Assert.Equal(System.Net.HttpStatusCode.Unauthorized, (await rp.GetAsync("v0/oauth/certificate-discovery")).StatusCode);
        // It maintains its own registration.
        using (var maintenance = new HttpRequestMessage(HttpMethod.Put, "v0/oauth/client_maintenance"))
        {
            // The client token authorizes maintenance of its own registration; json asserts that
            // the PUT succeeded.
            maintenance.Headers.Authorization = new("Bearer", clientToken);
            maintenance.Content = System.Net.Http.Json.JsonContent.Create(new { client_id = id, name = "Relying party", comments = "renamed", email = "rp@example.com", redirect_uris = new[] { "https://rp.example.com/callback" } });
            await json(await rp.SendAsync(maintenance));
        }

        // The code flow: the user's browser is sent to the authorization page, the user approves in the app, the
        // completion redirects to the relying party with the code, which it exchanges for a token.
        var (user, _, session) = await pairedUserWithUsageSessionAsync();
        // PKCE: with S256 the challenge is the Base64url SHA-256 of this verifier, and the code
        // exchange must present the verifier itself.
        const string verifier = "a-verifier-of-the-relying-party-at-least-43-characters-long";
        var challenge = Base64UrlTextEncoder.Encode(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.ASCII.GetBytes(verifier)));
        // The same query goes to authorize and again to complete-authorize, so both see identical
        // parameters.
        var oauth = $"client_id={id}&redirect_uri=https%3A%2F%2Frp.example.com%2Fcallback&response_type=code&scope=single_signature&state=s3&code_challenge={challenge}&code_challenge_method=S256";
        var page = await rp.GetAsync("v0/oauth/authorize?" + oauth);
        // The authorize call redirects to the page; its relative Location is resolved only so rid
        // can be read.
        var rid = Guid.Parse(QueryHelpers.ParseQuery(new Uri(new Uri("https://localhost"), page.Headers.Location!).Query)["rid"]!);
        using (var scope = host.Services.CreateScope())
            await (await controller<AuthorizationsController>(scope, user)).CreateAuthorization(rid, new ConsentData { CertificateUsageSession = session });
        // Completion redirects to the relying party's callback with the authorization code in the
        // query.
        var back = (await rp.GetAsync($"v0/oauth/complete-authorize?wasDenied=false&rid={rid}&{oauth}")).Headers.Location!;
        Assert.StartsWith("https://rp.example.com/callback", back.AbsoluteUri);
        var code = QueryHelpers.ParseQuery(back.Query)["code"]!;
        // Exchanging the code needs the same redirect URI and the verifier that matches the
        // challenge.
        var userToken = await token("v0/oauth/token", new()
        {
            ["grant_type"] = "authorization_code", ["code"] = code!, ["redirect_uri"] = "https://rp.example.com/callback", ["code_verifier"] = verifier,
        });

        // It names the approved certificate: its discovery reads it from Amplia and stops at the PKI SDK licence.
        amplia.Clear();
        // The licence stop surfaces as a server error, and only GetAsync reached the fake before
        // it.
        Assert.Equal(System.Net.HttpStatusCode.InternalServerError, (await discovery(userToken)).StatusCode);
        Assert.Equal(["GetAsync"], amplia);
    }

    [Fact]
    public async Task CertificateDiscoveryAndSignatureOfACertifiedTokenStopAtThePkiSdkLicence()
    {
        var (_, certificate, _) = await pairedUserWithUsageSessionAsync();
        // Builds the principal the controller sees for a token: paired certificate, serialized
        // Amplia session, and the scope set as its code string.
        ClaimsPrincipal token(Scopes scope, AgentTypes agentType = AgentTypes.Certified)
        {
            var identity = new ClaimsIdentity("test");
            identity.SetSubject("sub-maria");
            identity.SetAgentType(agentType);
            identity.SetCertificateId(certificate.Id);
            identity.SetManagedCertificateSession(new Melsano.Amplia.Client.ManagedCertificateSession { State = "amplia" }.Serialize());
            var principal = new ClaimsPrincipal(identity);
            principal.SetScope(scope.GetCode());
            return principal;
        }
        async Task<T> call<T>(ClaimsPrincipal user, Func<OAuthController, Task<T>> action)
        {
            using var scope = host.Services.CreateScope();
            return await action(controller<OAuthController>(scope, user));
        }
        // One raw hash; sign repeats it count times, so sign(2) carries two hashes.
        var hash = new Melsano.Psc.Api.Signatures.ToSignHashData { Id = "1", Alias = "doc", Hash = new byte[32], HashAlgorithm = "SHA256", SignatureFormat = SignatureFormats.Raw };
        Melsano.Psc.Api.Signatures.SignatureRequestData sign(int count) => new() { Hashes = Enumerable.Repeat(hash, count).ToList() };

        // An empty principal names no certificate, so discovery answers NotFound without reaching
        // the PKI SDK.
        Assert.Equal(DiscoveryStatus.NotFound.GetCode(), (await call(new ClaimsPrincipal(new ClaimsIdentity()), o => o.CertificateDiscovery(null!))).Status);
        // A certified token with the certificates scope reaches the certificate and stops at the
        // PKI licence.
        await Assert.ThrowsAsync<Melsano.Pki.LicenseException>(() => call(token(Scopes.Certificates), o => o.CertificateDiscovery(null!)));

        // Each of these three calls breaks one requirement and meets the others: agent type, then
        // scope, then the single-hash rule of single_signature.
        Assert.Equal(ErrorCodes.RequiredAgentTypeWasNotMet, (await Assert.ThrowsAsync<ApiException>(() => call(token(Scopes.SingleSignature, AgentTypes.ApiClient), o => o.Signature(sign(1))))).ErrorCode);
        Assert.Equal(ErrorCodes.INSUFFICIENT_SCOPE, (await Assert.ThrowsAsync<ApiException>(() => call(token(Scopes.Certificates), o => o.Signature(sign(1))))).ErrorCode);
        Assert.Equal(ErrorCodes.SIGNATURE_NOT_SINGLE, (await Assert.ThrowsAsync<ApiException>(() => call(token(Scopes.SingleSignature), o => o.Signature(sign(2))))).ErrorCode);
        // The trust arbitrator loads its roots through the PKI SDK first (a type initializer: the licence error comes wrapped).
        var stop = await Assert.ThrowsAnyAsync<Exception>(() => call(token(Scopes.SingleSignature), o => o.Signature(sign(1))));
        // GetBaseException unwraps the type-initializer wrapper down to the licence error.
        Assert.IsType<Melsano.Pki.LicenseException>(stop.GetBaseException());
        // Amplia is never asked to sign.
        Assert.DoesNotContain("SignHashesAsync", amplia);
    }
}
