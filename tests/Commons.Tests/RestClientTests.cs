/*
 * Tests how HttpRestClient turns HTTP responses into results or typed exceptions. A CannedHandler
 * stands in for the network by giving the same status and JSON body to every request. SlowClient
 * replaces the message handler through GetHttpMessageHandler, to check which Timeout value governs
 * a request.
 */
using System.Net;
using System.Text;
using Melsano.RestClient;

namespace Commons.Tests;

public class RestClientTests
{
    /// <summary>
    /// Ignores the request entirely, so each test fixes the reply through the status and body it
    /// passes to the constructor.
    /// </summary>
    private class CannedHandler : HttpMessageHandler
    {
        private readonly HttpStatusCode status;
        private readonly string body;
        public CannedHandler(HttpStatusCode status, string body) { this.status = status; this.body = body; }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            => Task.FromResult(new HttpResponseMessage(status) { Content = new StringContent(body, Encoding.UTF8, "application/json") });
    }

    /// <summary>
    /// The HttpClient wraps a CannedHandler, so requests to the api.test base address never leave
    /// the process.
    /// </summary>
    private static HttpRestClient client(HttpStatusCode status, string body)
        => new HttpRestClient(new Uri("http://api.test/"), null!, httpClient: new HttpClient(new CannedHandler(status, body)));

    [Fact]
    public async Task Get_returns_the_body_of_a_success()
    {
        var response = await client(HttpStatusCode.OK, "{\"name\":\"x\"}").GetAsync("api/things/1");
        Assert.Equal("{\"name\":\"x\"}", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Not_found_with_resource_maps_to_RestResourceNotFoundException()
    {
        // The resourceName and resourceId fields of a 404 body end up on the exception's
        // ResourceName and ResourceId.
        var ex = await Assert.ThrowsAsync<RestResourceNotFoundException>(() =>
            client(HttpStatusCode.NotFound, "{\"resourceName\":\"Thing\",\"resourceId\":\"1\"}").GetAsync("api/things/1"));
        Assert.Equal("Thing", ex.ResourceName);
        Assert.Equal("1", ex.ResourceId);
    }

    [Fact]
    public async Task Bad_request_with_field_errors_maps_to_RestValidationErrorException()
    {
        // Each entry in validationErrors becomes one item of ValidationErrors, carrying its field
        // name.
        var ex = await Assert.ThrowsAsync<RestValidationErrorException>(() =>
            client(HttpStatusCode.BadRequest, "{\"validationErrors\":[{\"field\":\"Name\",\"error\":\"required\"}]}").PostAsJsonAsync("api/things", new { }));
        Assert.Equal("Name", Assert.Single(ex.ValidationErrors).Field);
    }

    [Fact]
    public async Task Server_error_without_body_maps_to_RestErrorException_with_status()
    {
        // With an empty body there is nothing more specific to map, so the generic exception
        // carries only the status and the HTTP verb.
        var ex = await Assert.ThrowsAsync<RestErrorException>(() => client(HttpStatusCode.InternalServerError, "").DeleteAsync("api/things/1"));
        Assert.Equal(HttpStatusCode.InternalServerError, ex.StatusCode);
        Assert.Equal(HttpMethod.Delete, ex.Verb);
    }

    private class SlowClient : HttpRestClient
    {
        /// <summary>
        /// The constructor sets a 100 ms timeout, which is shorter than SlowHandler's 500 ms delay.
        /// </summary>
        public SlowClient() : base(new Uri("http://api.test/"), null!, null, TimeSpan.FromMilliseconds(100)) { }
        protected override HttpMessageHandler GetHttpMessageHandler() => new SlowHandler();
        private class SlowHandler : HttpMessageHandler
        {
            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                // The delay observes the cancellation token, so a timeout that fires cancels it
                // instead of letting it run out.
                await Task.Delay(500, cancellationToken);
                return new HttpResponseMessage(HttpStatusCode.OK);
            }
        }
    }

    [Fact]
    public async Task A_timeout_raised_after_construction_lets_a_slower_request_finish()
    {
        // Timeout is raised to 30 s in the initializer, after the constructor has run; a success
        // here shows the later value is the one applied to the request.
        var client = new SlowClient { Timeout = TimeSpan.FromSeconds(30) };
        Assert.True((await client.GetAsync("api/things/1")).IsSuccessStatusCode);
    }
}
