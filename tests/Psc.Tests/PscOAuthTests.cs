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
        Assert.False(string.IsNullOrEmpty(created.ClientSecret));

        using var scope = host.Services.CreateScope();
        var discovered = await controller<ClientsController>(scope).ClientDiscovery(created.ClientId);
        Assert.Equal(("Relying party", DiscoveryStatus.Success.GetCode()), (discovered.DisplayName, discovered.Status));
        Assert.Equal(DiscoveryStatus.NotFound.GetCode(), (await controller<ClientsController>(scope).ClientDiscovery(Guid.NewGuid().ToString())).Status);

        var principal = await scope.ServiceProvider.GetRequiredService<OAuthService>().GetClientCredentialsClaimsPrincipalAsync(created.ClientId);
        Assert.Equal(created.ClientId, principal.GetSubject());
        Assert.Equal(AgentTypes.ApiClient, principal.GetAgentType());
    }

    [Fact]
    public async Task ClientMaintenanceNeedsAnUncertifiedTokenForTheSameClient()
    {
        var created = await registerAsync();
        using var scope = host.Services.CreateScope();
        ClaimsPrincipal token(AgentTypes agentType)
        {
            var identity = new ClaimsIdentity("test");
            identity.SetSubject(created.ClientId);
            identity.SetAgentType(agentType);
            return new ClaimsPrincipal(identity);
        }
        var data = new ClientMaintenanceData { ClientId = created.ClientId, RedirectURIs = new() { new Uri("https://rp.example.com/new") } };

        var ex = await Assert.ThrowsAsync<ApiException>(() => controller<OAuthController>(scope, token(AgentTypes.Certified)).UpdateClient(data));
        Assert.Equal(ErrorCodes.RequiredAgentTypeWasNotMet, ex.ErrorCode);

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

        var denial = await oauth.GetDenialRedirectUrlAsync(new OpenIddictRequest { ClientId = created.ClientId, State = "s1" });
        Assert.StartsWith("https://rp.example.com/callback", denial);
        Assert.Contains("error=user_denied&state=s1", denial);

        var ex = await Assert.ThrowsAsync<ModelValidationException>(() => oauth.GetAuthorizationClaimsPrincipalAsync(created.ClientId, Guid.NewGuid().ToString()));
        Assert.Contains("rid", ex.Errors.Keys);
    }

    [Fact]
    public async Task UserDiscoveryNeedsClientCredentialsAndFindsCertificatesByTheNormalisedCpf()
    {
        var client = await registerAsync();
        using var scope = host.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
        db.Certificates.Add(new Certificate
        {
            Id = Guid.NewGuid(), ManagedCertificateId = Guid.NewGuid(), SubjectName = "Maria", SubjectIdentifier = "52998224725",
            CertificateType = "A1", CertificateAuthority = "CA", Thumbprint = "T", SerialNumber = "1", OrderNumber = "ORD-1",
            ValidityStartDate = DateTimeOffset.UtcNow.AddDays(-1), ValidityEndDate = DateTimeOffset.UtcNow.AddYears(1),
        });
        await db.SaveChangesAsync();
        UserCertificatesDiscoveryData data(string cpf, string secret) => new() { ClientId = client.ClientId, ClientSecret = secret, IdentifierType = IdentifierTypes.Cpf, Identifier = cpf };

        var found = await controller<OAuthController>(scope).UserDiscovery(data("529.982.247-25", client.ClientSecret));
        Assert.Equal(DiscoveryStatus.Success.GetCode(), found.Status);
        Assert.Single(found.Slots);

        var ex = await Assert.ThrowsAsync<ApiException>(() => controller<OAuthController>(scope).UserDiscovery(data("529.982.247-25", "wrong")));
        Assert.Equal(ErrorCodes.InvalidApplicationClientIdOrSecret, ex.ErrorCode);
        var invalid = await Assert.ThrowsAsync<ModelValidationException>(() => controller<OAuthController>(scope).UserDiscovery(data("123.456.789-00", client.ClientSecret)));
        Assert.Contains("identifier", invalid.Errors.Keys);
    }

    [Fact]
    public async Task AuthorizeFlowStartKeepsTheRequestForThePageUnderAFreshId()
    {
        var client = await registerAsync();
        using var scope = host.Services.CreateScope();
        var oauth = controller<OAuthController>(scope);
        var request = new OpenIddictRequest
        {
            ClientId = client.ClientId, RedirectUri = "https://rp.example.com/callback", ResponseType = "code",
            State = "s2", CodeChallenge = "challenge", CodeChallengeMethod = "S256",
        };
        oauth.HttpContext.Features.Set(new OpenIddictServerAspNetCoreFeature { Transaction = new OpenIddictServerTransaction { Request = request } });

        var redirect = Assert.IsType<LocalRedirectResult>(await oauth.StartAuthorizeFlow(null, minimalPage: true));
        var rid = Guid.Parse(QueryHelpers.ParseQuery(new Uri(new Uri("https://psc.example.com"), redirect.Url).Query)["rid"]!);

        var authorizations = controller<AuthorizationsController>(scope);
        Assert.Equal(AuthorizationRequestStatus.Pending, (await authorizations.CheckAuthorization(rid)).Status);
        var kept = await authorizations.GetAuthorizationRequestOAuthParamsV1(rid);
        Assert.Equal((client.ClientId, "s2", "challenge"), (kept.ClientId, kept.State, kept.CodeChallenge));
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
        PscApplicationBaseRequest request(bool isPublic, params string[] uris) => new()
        {
            Name = "App", Comments = "c", Email = "app@example.com", IsPublic = isPublic, RedirectURIs = uris.Select(u => new Uri(u)).ToList(),
        };

        var invalid = await Assert.ThrowsAsync<ModelValidationException>(() => call(a => a.Create(request(false))));
        Assert.Contains(nameof(PscApplicationBaseRequest.RedirectURIs), invalid.Errors.Keys);
        Assert.Null((await call(a => a.Create(request(true)))).Secret);

        var created = await call(a => a.Create(request(false, "https://app.example.com/cb")));
        var clientId = (await call(a => a.Get(created.Id))).ClientId;
        var renewed = await call(a => a.GenerateNewSecret(created.Id));
        using var scope = host.Services.CreateScope();
        var repository = scope.ServiceProvider.GetRequiredService<PscApplicationRepository>();
        Assert.False(await repository.ValidateClientCredentialsAsync(clientId, created.Secret));
        Assert.True(await repository.ValidateClientCredentialsAsync(clientId, renewed.Secret));
    }
}
