/*
 * Tests the service-invoice client against a local NFEioServer that accepts API key key1 for
 * company c1. An invoice is created and read back, and refused requests surface as
 * NFEioClientException with a mapped error code. Requests reach the local server only through the
 * ToLocal handler given to the factory.
 */
using Melsano.NFEio.Client;
using Melsano.NFEio.Client.Models;
using Melsano.NFEio.Client.Models.Request;
using StandIns;

namespace Clients.Tests;

public class NFEioTests
{
    /// <summary>
    /// The client's endpoint is fixed in the code; the HttpClient the factory takes sends its
    /// requests to the local stand-in instead, keeping path and query.
    /// </summary>
    private sealed class ToLocal(string url) : DelegatingHandler(new HttpClientHandler())
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken token)
        {
            // Only scheme, host and port are replaced. PathAndQuery keeps the route and query the
            // client built, so the server receives them as sent.
            request.RequestUri = new Uri(new Uri(url), request.RequestUri!.PathAndQuery);
            return base.SendAsync(request, token);
        }
    }

    [Fact]
    public async Task Invoice_is_created_and_read_back_and_errors_map_to_codes()
    {
        using var service = new NFEioServer("key1", "c1");
        var factory = new NFEioClientFactory("key1", new HttpClient(new ToLocal(service.Url)));
        var invoices = factory.CreateServiceInvoicesClient("c1");

        var created = await invoices.CreateAsync(new ServiceInvoiceRequest { Description = "Signatures", ServicesAmount = 10.5, CityServiceCode = "0107" });
        var read = await invoices.GetAsync(created.Id);
        Assert.Equal("Signatures", read.Description);
        Assert.Equal(10.5, read.ServicesAmount);
        Assert.Equal(FlowStatus.WaitingSend, read.FlowStatus);

        // An empty request has no description, which the server rejects as InvalidParameter. Its
        // message passes through unchanged.
        var invalid = await Assert.ThrowsAsync<NFEioClientException>(() => invoices.CreateAsync(new ServiceInvoiceRequest()));
        Assert.Equal(ErrorCodes.InvalidParameter, invalid.Error.ErrorCode);
        Assert.Equal("description is required", invalid.Error.ErrorMessage);

        // A second factory with a key the server doesn't know reads the same invoice and is
        // refused as InvalidApikey.
        var unauthorized = await Assert.ThrowsAsync<NFEioClientException>(
            () => new NFEioClientFactory("other", new HttpClient(new ToLocal(service.Url))).CreateServiceInvoicesClient("c1").GetAsync(created.Id));
        Assert.Equal(ErrorCodes.InvalidApikey, unauthorized.Error.ErrorCode);
    }
}
