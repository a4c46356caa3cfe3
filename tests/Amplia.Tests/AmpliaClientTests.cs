/*
 * Runs the Amplia client library against the site hosted in process by the ASP.NET Core test
 * server, so every client call is a real HTTP request answered without a network. clientAsync
 * seeds an application with admin access to the test subscription, gives it a key, and builds the
 * client on the test server's HttpClient. Each test then checks the client's answers against the
 * database or the key store, not against the client alone.
 */
using System.Security.Cryptography;
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Api.Orders;
using Melsano.Amplia.Api.Templates;
using Melsano.Amplia.Client;
using Melsano.Amplia.Site.Controllers;
using Melsano.Amplia.Site.Entities;
using Melsano.Amplia.Site.KeyStores;
using Melsano.Amplia.Site.Services;
using Melsano.Pki;
using Melsano.Spa.Engine.Authentication;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Certificate = Melsano.Amplia.Site.Entities.Certificate;

namespace Amplia.Tests;

/// <summary>
/// 012's AmpliaService against the site served whole in process: an application of the subscription,
/// an admin there, calls it with its API key.
/// </summary>
public sealed class AmpliaClientTests : AmpliaHostTests
{
    protected override bool Served => true;
    /// <summary>
    /// A command-line style configuration override that turns the site's issue procedure
    /// confirmation setting off for this host.
    /// </summary>
    protected override string[] Settings => ["--Amplia:IssueProcedureConfirmationEnabled=false"];

    /// <summary>The application and its key as the engine's CreateApplicationKeyAsync makes them.</summary>
    private async Task<IAmpliaService> clientAsync()
    {
        var app = new Application { Id = Guid.NewGuid(), Name = "Client", SubscriptionId = subscription.Id };
        // The Admin role on the test subscription is the access that the API key below
        // authenticates as.
        app.AppSubscriptions.Add(new SubscriptionAccess { SubscriptionId = subscription.Id, Roles = [Roles.Admin] });
        var subKey = RandomNumberGenerator.GetBytes(16);
        // Only the hash of the 16 random bytes is stored, computed by the site's own hasher, so
        // the site can match the raw bytes that the client sends later.
        var hash = host.Services.GetRequiredService<IApiKeyHasher>().HashKey(subKey);
        var key = await addAsync(new ApplicationKey { Id = Guid.NewGuid(), Application = app, Hash = hash, Description = "tests", DateCreated = DateTimeOffset.Now, DateExpires = DateTimeOffset.Now.AddYears(1) });
        var http = host.GetTestClient();
        // The encoded key carries the stored key's id and the raw bytes. The client uses the test
        // server's HttpClient and base address, so its requests reach the in-process site.
        return AmpliaServicesFactory.GetService(new AmpliaOptions { Endpoint = http.BaseAddress!.AbsoluteUri, ApiKey = new StructuredApiKey(key.Id, subKey, "Client").Encode() }, http);
    }

    [Fact]
    // (The client starts the end user's issue procedure on the v4 API only for sites of version 3.11 or later, which this build does not state.)
    public async Task OrderIsCreatedAndReadWithItsSecretAndItsCertificateIssuedUpToTheLicence()
    {
        var ca = await seedCAAsync("Issuing");
        using var scope = host.Services.CreateScope();
        // The issuing CA gets certificate content in the CA certificate store before any order
        // names it.
        await scope.ServiceProvider.GetRequiredService<ICACertificateStore>().PutAsync(ca.Id, [0x30, 0x00]);
        // The template is made through the controller in this scope, not through the client.
        var template = await controller<TemplatesController>(scope).Create(new CreateTemplateRequest { Name = "Persons", Kind = CertificateKinds.PublicKey, Format = CertificateFormats.PkiBrazil });
        var amplia = await clientAsync();

        var order = await amplia.CreateOrderAsync(new CreateOrderRequest2<PkiBrazilCertificateParameters>
        {
            CAId = ca.Id, TemplateId = template.Id, Validity = TimeSpan.FromDays(365),
            Parameters = new PkiBrazilCertificateParameters { Name = "Ana Souza", Cpf = "52998224725", EmailAddress = "ana@example.com" },
        });
        var secret = await amplia.GetOrderSecretAsync(order.Id);
        // The licence refusal is no API error: the site answers it as an unexpected error.
        var issue = await Assert.ThrowsAsync<Melsano.RestClient.RestErrorException>(() => amplia.IssueCertificateAsync(order.Id, "MAA="));

        Assert.Equal(order.Id, (await amplia.GetOrderAsync(order.Id)).Id);
        // The order is also read back from the database, so the test knows it was stored and not
        // only echoed.
        Assert.Equal(order.Id, (await dbAsync(db => db.Set<Melsano.Amplia.Site.Entities.Order>().FindAsync(order.Id).AsTask()))!.Id);
        Assert.False(string.IsNullOrEmpty(secret));
        // The refused issue comes back as a 500 status, not as an AmpliaException.
        Assert.Equal(System.Net.HttpStatusCode.InternalServerError, issue.StatusCode);
    }

    [Fact]
    public async Task KeySignsAHashAndACertificateIsApprovedAndRevokedOnce()
    {
        var key = await seedKeyAsync("signer");
        var ca = await seedCAAsync("Issuing");
        // Seeded as pending approval, so the approve call below has something to approve before
        // the revocation.
        var cert = await addAsync(new Certificate
        {
            Id = Guid.NewGuid(), CAId = ca.Id, Kind = CertificateKinds.PublicKey, SubjectName = "Ana Souza", SerialNumber = "1", ContentDigest = "", Keywords = [],
            DateIssued = DateTimeOffset.Now, DateEffective = DateTimeOffset.Now.AddDays(1), DateExpires = DateTimeOffset.Now.AddYears(1), IsPendingApproval = true,
        });
        using var scope = host.Services.CreateScope();
        using var csp = await scope.ServiceProvider.GetRequiredService<IKeyStoreProvider>().GetKeyStore("Database").ConnectRootAsync();
        // The public key is read straight from the Database key store, so the signature is checked
        // without going through the client.
        var publicKey = (RSAPublicKey)(await csp.GetPublicKeyAsync(key.GetKeyStoreParameters()))!;
        var amplia = await clientAsync();
        var hash = SHA256.HashData("to be signed"u8);

        var signature = await amplia.SignHashWithKeyAsync(key.Id, null, hash, DigestAlgorithms.SHA256);
        await amplia.ApproveCertificateAsync(cert.Id);
        await amplia.RevokeCertificateAsync(cert.Id);
        // A second revocation of the same certificate must fail; its error code is checked below.
        var again = await Assert.ThrowsAsync<AmpliaException>(() => amplia.RevokeCertificateAsync(cert.Id));

        Assert.True(publicKey.VerifyHash(DigestAlgorithm.SHA256, hash, signature));
        Assert.Equal(ErrorCodes.CertificateAlreadyRevoked, again.Code);
    }
}
