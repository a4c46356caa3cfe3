/*
 * Drives the Cloudhub client against a local CloudhubServer that holds one holder's certificate,
 * with its private key, under the service name "vault". The session is created by CPF and the
 * returned authorization URL is followed without redirects. The session id is then read from the
 * Location query string. The test reads the certificate and the custom state for that session and
 * has a hash signed. It verifies the signature with the certificate's public key, and finally
 * checks that an unknown session is refused.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Melsano.Cloudhub.Api;
using Melsano.Cloudhub.Client;
using Melsano.Cloudhub.ClientCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using StandIns;

namespace Clients.Tests;

public class CloudhubTests
{
    /// <summary>
    /// The cloud signing flow the Signer site runs: discover the holder's trust services, the user authorizes at
    /// one, the site reads the session's certificate and has a hash signed with its key.
    /// </summary>
    [Fact]
    public async Task Session_DiscoveredAuthorizedThenSignsAHash()
    {
        using var rsa = RSA.Create(2048);
        using var certificate = new CertificateRequest("CN=Holder", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
        // The server gets the certificate object that still has its RSA key, which lets it produce
        // real signatures.
        using var server = new CloudhubServer("key", new CloudhubServer.Holder("vault", "11111111111", certificate));
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["Cloudhub:Endpoint"] = server.Url,
            ["Cloudhub:ApiKey"] = "key",
        }).Build();
        var services = new ServiceCollection();
        services.AddCloudhub().Configure(configuration.GetSection("Cloudhub"));
        var cloudhub = services.BuildServiceProvider().GetRequiredService<ICloudhubService>();

        var discovered = await cloudhub.CreateSessionAsync(new SessionCreateRequest
        {
            Identifier = "11111111111", IdentifierType = IdentifierTypes.CPF, RedirectUri = "https://site.test/back", CustomState = "doc-1",
        });
        var service = Assert.Single(discovered.Services);
        Assert.Equal("vault", service.ServiceInfo.ServiceName);

        // With redirects disabled, the Location header can be read instead of being followed.
        using var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        var back = (await browser.GetAsync(service.AuthUrl)).Headers.Location!;
        // The server returns the session id in the query string under "session".
        var session = System.Web.HttpUtility.ParseQueryString(back.Query)["session"]!;

        var held = await cloudhub.GetCertificateModelAsync(session);
        Assert.Equal(certificate.RawData, held.Content);
        // The CustomState given when the session was created comes back for that session.
        Assert.Equal("doc-1", await cloudhub.GetCustomStateAsync(session));
        var hash = SHA256.HashData("to sign"u8);
        var signature = await cloudhub.SignHashAsync(new SignHashRequest { Session = session, Hash = hash, DigestAlgorithmOid = "2.16.840.1.101.3.4.2.1" });
        using var publicKey = X509CertificateLoader.LoadCertificate(held.Content).GetRSAPublicKey()!;
        // The check uses the public key of the certificate that was returned. It passes only if
        // the server signed with the holder's key, using PKCS#1 v1.5 over SHA-256.
        Assert.True(publicKey.VerifyHash(hash, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));

        // "other" is not a session the server issued. The failure is reported by CodeStr.
        var error = await Assert.ThrowsAsync<CloudhubApiException>(() => cloudhub.SignHashAsync(new SignHashRequest { Session = "other", Hash = hash, DigestAlgorithmOid = "2.16.840.1.101.3.4.2.1" }));
        Assert.Equal("SessionInvalidOrAlreadyUsed", error.CodeStr);
    }
}
