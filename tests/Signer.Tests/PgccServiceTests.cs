/*
 * Builds the consent service through its dependency-injection extensions from an in-memory "Pgcc"
 * configuration section. Every HTTP call the service makes is routed into OpenConsentStandIn,
 * which records the request and answers with either a token or a consent event. The first test
 * checks that registering consent first obtains a bearer token and then posts the CPF digits-only.
 * The second checks that a consent event whose status is not the active one raises
 * PgccServiceRegisterConsentException, and that the exception's message leaves out the formatted
 * CPF.
 */
using System.Net;
using System.Text;
using Melsano.PgccService;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Signer.Tests;

/// <summary>
/// The consent service (003) as the site's biometric consent uses it: configured from a section,
/// OpenConsent as provider, over HTTP (answered here by a stand-in handler).
/// </summary>
public class PgccServiceTests
{
    /// <summary>
    /// Answers by path: a path ending in /auth gets a token body, and any other path gets a consent
    /// event carrying the status given to the constructor. One instance therefore serves both the
    /// token call and the registration call.
    /// </summary>
    private class OpenConsentStandIn(string consentStatus) : HttpMessageHandler
    {
        /// <summary>
        /// Holds one entry per request in arrival order, so after a registration the last entry is
        /// the registration itself.
        /// </summary>
        public List<(string Path, string Auth, string Body)> Calls = new();
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
        {
            // Auth is null for a request that carries no Authorization header, because of the
            // null-conditional read.
            Calls.Add((request.RequestUri.AbsolutePath, request.Headers.Authorization?.ToString(), await request.Content.ReadAsStringAsync(ct)));
            var body = request.RequestUri.AbsolutePath.EndsWith("/auth")
                ? "{\"access_token\":\"tok\",\"expires_in\":3600}"
                : "{\"event\":\"consentimento.ativo.criado\",\"data\":{\"idConsentimento\":\"c1\",\"status\":\"" + consentStatus + "\"}}";
            return new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(body, Encoding.UTF8, "application/json") };
        }
    }

    private static IPgccService build(OpenConsentStandIn standIn)
    {
        var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["Pgcc:Type"] = "OpenConsent",
            ["Pgcc:Endpoint"] = "http://pgcc.test/",
            ["Pgcc:Cnpj"] = "11.222.333/0001-81",
            ["Pgcc:Secret"] = "s3cret",
        }).Build();
        var services = new ServiceCollection();
        services.AddLogging();
        // Makes every HttpClient the container creates use this handler as its primary handler, so
        // no call leaves the process.
        services.ConfigureHttpClientDefaults(b => b.ConfigurePrimaryHttpMessageHandler(() => standIn));
        Microsoft.Extensions.DependencyInjection.MelsanoPgccServiceServiceCollectionExtensions.AddPgccService(services)
            .Configure(config.GetSection("Pgcc")).AddStandardProviders();
        // Each call builds a new container, so every test gets a service with no state left from
        // another test.
        return services.BuildServiceProvider().GetRequiredService<IPgccService>();
    }

    /// <summary>
    /// Times come from the current clock, and ExpiresAt is one year after the moment of the call.
    /// </summary>
    private static RegisterConsentRequest request() => new()
    {
        Cpf = "123.456.789-09", UseCaseId = "case", CollectionMethod = "APP",
        RequestedAt = DateTimeOffset.Now, AnsweredAt = DateTimeOffset.Now, ExpiresAt = DateTimeOffset.Now.AddYears(1),
    };

    [Fact]
    public async Task RegistersConsentOnOpenConsent()
    {
        var standIn = new OpenConsentStandIn("ATIVO");

        var result = await build(standIn).RegisterConsentAsync(request());

        Assert.Equal("c1", result.Id);
        // The token comes from the /auth answer, so registration must present it as "Bearer tok".
        var register = standIn.Calls.Last();
        Assert.Equal("Bearer tok", register.Auth);
        Assert.Contains("\"cpfTitular\":\"12345678909\"", register.Body);
    }

    [Fact]
    public async Task ConsentNotActiveIsRefusedWithoutShowingTheCpf()
    {
        // The status PENDENTE differs from the ATIVO of the passing test, and that difference
        // alone makes registration throw.
        var e = await Assert.ThrowsAsync<PgccServiceRegisterConsentException>(() => build(new OpenConsentStandIn("PENDENTE")).RegisterConsentAsync(request()));

        Assert.DoesNotContain("123.456.789-09", e.Message);
    }
}
