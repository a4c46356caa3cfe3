/*
 * Fake HTTP handler for the tests: records each request with its body and returns the reply
 * function's status and text as UTF-8 JSON.
 */
using System.Net;
using System.Text;

namespace AmpliaRegNg.Tests;

/// <summary>Answers every request with the function's reply and keeps the requests it saw.</summary>
class FakeHandler(Func<HttpRequestMessage, string, (HttpStatusCode, string)> reply) : HttpMessageHandler
{
    public List<(HttpRequestMessage Request, string Body)> Seen { get; } = new();

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
    {
        // Read before replying so the reply function and Seen both get it; a request without
        // content is recorded with an empty body.
        var body = request.Content == null ? "" : await request.Content.ReadAsStringAsync(ct);
        lock (Seen) Seen.Add((request, body));
        var (status, text) = reply(request, body);
        return new HttpResponseMessage(status) { RequestMessage = request, Content = new StringContent(text, Encoding.UTF8, "application/json") };
    }
}
