/*
 * Tests the politically exposed person query with the typed client, over a handler that answers
 * every request with one fixed status and body. Also tests the rule that decides whether the query
 * is configured.
 */
using System.Net;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Services.PortalTransparencia;
using Microsoft.Extensions.DependencyInjection;

namespace AmpliaRegNg.Tests;

// Anti-fraud: the PEP (politically exposed person) query by CPF, registered as the site does
// (services.AddHttpClient<PortalTransparenciaService>()), against a fake portal.
public class PepQueryTests
{
    /// <summary>
    /// Every request, whatever its path, gets the same status and body.
    /// </summary>
    static (PortalTransparenciaService, FakeHandler) build(HttpStatusCode status, string body)
    {
        var handler = new FakeHandler((_, _) => (status, body));
        var services = new ServiceCollection();
        services.Configure<PortalTransparenciaConfig>(c => { c.ApiKey = "key-1"; c.Endpoint = "http://portal.test/base"; });
        services.AddHttpClient<PortalTransparenciaService>().ConfigurePrimaryHttpMessageHandler(() => handler);
        return (services.BuildServiceProvider().GetRequiredService<PortalTransparenciaService>(), handler);
    }

    [Fact]
    public async Task ListPepsByCpf_SendsKeyAndCpf_ReadsPeps()
    {
        var (service, handler) = build(HttpStatusCode.OK, "[{\"cpf\":\"***.456.789-**\",\"nome\":\"FULANO\",\"sigla_funcao\":\"DEP\"}]");

        var peps = await service.ListPepsByCpfAsync("123.456.789-09");

        var pep = Assert.Single(peps);
        Assert.Equal("FULANO", pep.Nome);
        Assert.Equal("DEP", pep.SiglaFuncao);
        var request = handler.Seen.Single().Request;
        // The endpoint's path is kept, the CPF goes out as given with its punctuation, and the
        // first page is asked for.
        Assert.Equal("http://portal.test/base/api-de-dados/peps?cpf=123.456.789-09&pagina=1", request.RequestUri!.ToString());
        // The key travels in the chave-api-dados header, not in the query string.
        Assert.Equal("key-1", request.Headers.GetValues("chave-api-dados").Single());
    }

    [Fact]
    public async Task ListPepsByCpf_PortalError_Throws()
    {
        var (service, _) = build(HttpStatusCode.Unauthorized, "{}");
        // A 401 reply reaches the caller as HttpRequestException.
        await Assert.ThrowsAsync<HttpRequestException>(() => service.ListPepsByCpfAsync("12345678909"));
    }

    [Fact]
    public void PepQuery_IsConfiguredOnlyWithKey()
    {
        // An API key is required, and with one the query is on unless PepQueryEnabled is set to
        // false.
        Assert.False(new PortalTransparenciaConfig().IsPepQueryConfigured());
        Assert.True(new PortalTransparenciaConfig { ApiKey = "k" }.IsPepQueryConfigured());
        Assert.False(new PortalTransparenciaConfig { ApiKey = "k", PepQueryEnabled = false }.IsPepQueryConfigured());
    }
}
