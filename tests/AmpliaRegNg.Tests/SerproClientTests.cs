/*
 * Exercises the SERPRO client exactly as AddSerproClient registers it. Every HTTP request goes to
 * one FakeHandler, whose replies come from a delegate that receives the request and its body.
 * build also returns the handler, so tests can inspect the requests it saw. gateway answers /token
 * with a bearer token valid for an hour and any other path with a positive validation.
 */
using System.Net;
using Melsano.SerproClient;
using Melsano.SerproClient.Api;
using Melsano.SerproClient.Api.PFBasicaV4;
using Melsano.SerproClient.Api.Validation;
using Microsoft.Extensions.DependencyInjection;

namespace AmpliaRegNg.Tests;

// Holder data validation through SERPRO Datavalid (034), registered as the site does
// (services.AddSerproClient().Configure(...)); the SERPRO gateway is a fake handler.
public class SerproClientTests
{
    static (ISerproService, FakeHandler) build(Func<HttpRequestMessage, string, (HttpStatusCode, string)> reply)
    {
        var handler = new FakeHandler(reply);
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddSerproClient();
        services.Configure<SerproOptions>(o => { o.ConsumerKey = "ck"; o.ConsumerSecret = "cs"; o.Endpoint = "http://serpro.test"; });
        // ConfigureHttpClientDefaults covers every client the factory builds. Because of this, the
        // token call and the API call both reach the same handler.
        services.ConfigureHttpClientDefaults(b => b.ConfigurePrimaryHttpMessageHandler(() => handler));
        return (services.BuildServiceProvider().GetRequiredService<ISerproService>(), handler);
    }

    /// <summary>
    /// Replies depend only on the path; the method and the body are ignored.
    /// </summary>
    static (HttpStatusCode, string) gateway(HttpRequestMessage r, string body) =>
        r.RequestUri!.AbsolutePath == "/token"
            ? (HttpStatusCode.OK, "{\"access_token\":\"tok-1\",\"token_type\":\"Bearer\",\"expires_in\":3600}")
            : (HttpStatusCode.OK, "{\"rfb_existe\":true,\"rfb\":{\"nome\":true,\"nome_similaridade\":0.98}}");

    [Fact]
    public async Task ValidatePfBasica_GetsTokenOnce_SendsSnakeCaseBody()
    {
        var (service, handler) = build(gateway);
        var input = new PFBasicaV4Input { Cpf = "12345678909", Validacao = new PFBasicaValidation { Nome = "FULANO" } };

        var first = await service.ValidatePfBasicaV4Async(input);
        // The second call must reuse the cached token. The one-hour expiry keeps the token valid,
        // so only one /token request is expected.
        await service.ValidatePfBasicaV4Async(input);

        Assert.True(first.Result.RFBExiste);
        Assert.Single(handler.Seen, s => s.Request.RequestUri!.AbsolutePath == "/token");
        var token = handler.Seen.First(s => s.Request.RequestUri!.AbsolutePath == "/token").Request;
        // The token request authenticates with Basic credentials built from ConsumerKey and
        // ConsumerSecret.
        Assert.Equal("Basic Y2s6Y3M=", token.Headers.Authorization!.ToString());
        var call = handler.Seen.Last();
        Assert.Equal("/datavalid/v4/pf-basica", call.Request.RequestUri!.AbsolutePath);
        Assert.Equal("Bearer tok-1", call.Request.Headers.Authorization!.ToString());
        // Whitespace is removed first, so the check holds however the JSON is indented. Property
        // names must reach the wire in snake case.
        Assert.Contains("\"validacao\":{\"nome\":\"FULANO\"", System.Text.RegularExpressions.Regex.Replace(call.Body, @"\s", ""));
    }

    [Fact]
    public async Task ValidatePfBasica_Unprocessable_ThrowsWithViolation()
    {
        // The token still succeeds here, so the 422 comes from the validation call itself.
        var (service, _) = build((r, b) => r.RequestUri!.AbsolutePath == "/token"
            ? gateway(r, b)
            : (HttpStatusCode.UnprocessableEntity, "{\"code\":\"DV010\",\"args\":[]}"));

        var ex = await Assert.ThrowsAsync<SerproException>(() => service.ValidatePfBasicaV4Async(new PFBasicaV4Input { Cpf = "1" }));

        Assert.Equal(HttpStatusCode.UnprocessableEntity, ex.StatusCode);
        // The code in the error body is mapped to the ViolationCode enum.
        Assert.Equal(ViolationCode.DV010, ex.Violation.Code);
    }
}
