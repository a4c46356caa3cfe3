/*
 * Tests the face-match service with its real authenticator over a fake handler that answers token
 * requests and analysis requests by path. One test checks that two analyses share one token, sent
 * as a Bearer header. The other checks that an error status in the reply and a failed HTTP status
 * both end in the service's exception.
 */
using System.Net;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Services.Acertpix;
using Melsano.AmpliaRegNg.Site.Services.Acertpix.Models;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace AmpliaRegNg.Tests;

// Document validation through Acertpix: the site's authenticator (client-credentials token, cached per
// product) and HTTP service; the Acertpix API is a fake handler.
public class AcertpixTests
{
    /// <summary>
    /// The authenticator is a singleton so its token cache outlives each call, and the handler is
    /// returned so tests can inspect what was sent.
    /// </summary>
    static (FacematchService, FakeHandler) build(Func<HttpRequestMessage, string, (HttpStatusCode, string)> reply)
    {
        var handler = new FakeHandler(reply);
        var services = new ServiceCollection();
        services.AddLogging();
        services.Configure<AcertpixConfig>(c => { c.Endpoint = "http://acertpix.test/"; c.Facematch = new FacematchConfig { ClientId = "id", ClientSecret = "secret" }; });
        services.Configure<GeneralConfig>(c => { });
        services.AddSingleton<IAcertpixAuthenticator, AcertpixAuthenticator>();
        services.AddHttpClient<FacematchService>();
        // Set as the default primary handler for every client, so the token request reaches the
        // fake handler too, as the single token request counted below shows.
        services.ConfigureHttpClientDefaults(b => b.ConfigurePrimaryHttpMessageHandler(() => handler));
        return (services.BuildServiceProvider().GetRequiredService<FacematchService>(), handler);
    }

    static EnviarAnaliseBiometriaDTO request() => new() { Chave = "k1", Cpf = "12345678909", ImagemFrente = [1, 2, 3], ImagemSelfie = [4, 5, 6] };

    [Fact]
    public async Task Facematch_AuthenticatesOnce_AndReadsTheSimilarity()
    {
        var (service, handler) = build((r, b) => r.RequestUri!.AbsolutePath == "/OAuth2/Token"
            ? (HttpStatusCode.OK, "{\"access_token\":\"tok-1\",\"token_type\":\"Bearer\",\"expires_in\":86400}")
            : (HttpStatusCode.OK, "{\"Status\":0,\"AnaliseId\":7,\"Similaridade\":97.5}"));

        var first = await service.EnviarAnaliseAsync(request());
        await service.EnviarAnaliseAsync(request());

        Assert.Equal(97.5, first.Similaridade);
        // Two analyses but one token request: the second reused the cached token.
        Assert.Single(handler.Seen, s => s.Request.RequestUri!.AbsolutePath == "/OAuth2/Token");
        var call = handler.Seen.Last().Request;
        Assert.Equal("Bearer", call.Headers.Authorization!.Scheme);
        Assert.Equal("tok-1", call.Headers.Authorization.Parameter);
    }

    [Fact]
    public async Task ErrorStatus_AndFailedHttp_BecomeAcertpixException()
    {
        var (service, _) = build((r, b) => r.RequestUri!.AbsolutePath == "/OAuth2/Token"
            ? (HttpStatusCode.OK, "{\"access_token\":\"tok-1\",\"token_type\":\"Bearer\",\"expires_in\":86400}")
            : (HttpStatusCode.OK, "{\"Status\":1,\"Mensagens\":[\"imagem ilegivel\"]}"));
        // Status 1 with Mensagens turns into the exception, whose message carries the text.
        var ex = await Assert.ThrowsAsync<AcertpixException>(() => service.EnviarAnaliseAsync(request()));
        Assert.Contains("imagem ilegivel", ex.Message);

        // Every reply is 401 here, the token request included.
        var (failing, _) = build((r, b) => (HttpStatusCode.Unauthorized, "{}"));
        await Assert.ThrowsAsync<AcertpixException>(() => failing.EnviarAnaliseAsync(request()));
    }
}
