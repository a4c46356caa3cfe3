/*
 * Tests the client registered as users do, with AddAmpliaReg, and with the fake handler attached
 * to the named client the service sends through. It checks the route, key and Accept-Language
 * header of an order creation. It also checks that an error reply becomes the client's exception
 * with the parsed code and message, and that a call needing an account fails without an API key
 * before any request is sent.
 */
using System.Net;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.AmpliaRegNg.Client;
using Microsoft.Extensions.DependencyInjection;

namespace AmpliaRegNg.Tests;

// The site's client (046) registered as its users do (services.AddAmpliaReg(...)); the site is a fake handler.
public class AmpliaRegClientTests
{
    static (IAmpliaRegService, FakeHandler) build(Func<HttpRequestMessage, string, (HttpStatusCode, string)> reply)
    {
        var handler = new FakeHandler(reply);
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddAmpliaReg(o => { o.Endpoint = "http://ampliareg.test/"; o.ApiKey = "key-1"; o.CultureName = "pt-BR"; });
        // The client is named after the service interface; requests reaching the handler show the
        // service sends through this name.
        services.AddHttpClient(nameof(IAmpliaRegService)).ConfigurePrimaryHttpMessageHandler(() => handler);
        return (services.BuildServiceProvider().GetRequiredService<IAmpliaRegService>(), handler);
    }

    [Fact]
    public async Task CreateOrder_PostsToTheFormatsRoute_WithKeyAndLanguage()
    {
        var (client, handler) = build((r, b) => (HttpStatusCode.OK, "{\"id\":\"0f8fad5b-d9cb-469f-a165-70867728950e\",\"number\":\"123-456-789\"}"));

        var response = await client.CreateOrderAsync(new OrderCreateRequest<BrazilOrderCreateParameters>
        {
            Parameters = new BrazilOrderCreateParameters { Cpf = "12345678909", Name = "FULANO" },
            IssueType = IssueTypes.Presential,
        });

        Assert.Equal("123-456-789", response.Number);
        // Single asserts exactly one request and deconstructs it into the request and its body.
        var (request, body) = Assert.Single(handler.Seen);
        Assert.Equal(HttpMethod.Post, request.Method);
        Assert.Equal("/api/brazil/orders", request.RequestUri!.AbsolutePath);
        Assert.Equal("pt-BR", request.Headers.AcceptLanguage.Single().Value);
        // Only that the key appears in some header is checked, not which header.
        Assert.Contains("key-1", request.Headers.ToString());
        Assert.Contains("12345678909", body);
    }

    [Fact]
    public async Task SiteError_BecomesAmpliaRegException_WithTheSitesCode()
    {
        var (client, _) = build((r, b) => (HttpStatusCode.UnprocessableEntity, "{\"code\":\"CertificateTypeNotFound\",\"message\":\"no such type\"}"));

        var ex = await Assert.ThrowsAsync<AmpliaRegException>(() => client.GetPreApprovedOrderAsync("123-456-789"));

        // The code string in the reply is read into the ErrorCodes value of the same name.
        Assert.Equal(ErrorCodes.CertificateTypeNotFound, ex.Code);
        Assert.Equal("no such type", ex.ErrorMessage);
    }

    [Fact]
    public async Task CallsNeedingAnAccount_FailBeforeSending_WithoutApiKey()
    {
        var handler = new FakeHandler((r, b) => (HttpStatusCode.OK, "{}"));
        var services = new ServiceCollection();
        services.AddLogging();
        // Only the endpoint is set, so there is no API key.
        services.AddAmpliaReg(o => o.Endpoint = "http://ampliareg.test/");
        services.AddHttpClient(nameof(IAmpliaRegService)).ConfigurePrimaryHttpMessageHandler(() => handler);
        var client = services.BuildServiceProvider().GetRequiredService<IAmpliaRegService>();

        await Assert.ThrowsAsync<InvalidOperationException>(() => client.CheckBioEnrollmentAsync("12345678909"));
        // Nothing reached the handler: the check runs before sending.
        Assert.Empty(handler.Seen);
    }
}
