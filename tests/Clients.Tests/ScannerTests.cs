using Melsano.Scanner.Api;
using Melsano.Scanner.Client;
using Microsoft.Extensions.DependencyInjection;

namespace Clients.Tests;

public class ScannerTests
{
    /// <summary>
    /// Scanner API stand-in: knows one scan session with one document, needs the API key as bearer token, and answers any other
    /// id with the API's 422 error model; a disabled integration refuses before calling it.
    /// </summary>
    [Fact]
    public async Task GetScanSession_ReadsItsDocumentsAndMapsErrorsToScannerException()
    {
        var known = Guid.NewGuid();
        using var server = new LocalHttp((request, body) =>
        {
            if (request.Headers["Authorization"] != "Bearer key")
                return (401, "");
            return request.Url!.AbsolutePath.EndsWith(known.ToString())
                ? (200, $"{{\"id\":\"{known}\",\"documents\":[{{\"id\":\"{Guid.NewGuid()}\",\"fileName\":\"scan.pdf\",\"contentLength\":42,\"hash\":{{\"algorithm\":\"SHA256\",\"value\":\"AA==\"}}}}]}}")
                : (422, "{\"code\":\"AgentNotFound\",\"message\":\"not found\"}");
        });
        var services = new ServiceCollection();
        services.AddScanner(o => { o.Endpoint = server.Url; o.ApiKey = "key"; });
        var scanner = services.BuildServiceProvider().GetRequiredService<IScannerService>();

        var session = await scanner.GetScanSessionAsync(known);
        Assert.Equal(known, session.Id);
        Assert.Equal("scan.pdf", Assert.Single(session.Documents).FileName);

        var error = await Assert.ThrowsAsync<ScannerException>(() => scanner.GetScanSessionAsync(Guid.NewGuid()));
        Assert.Equal(ErrorCodes.AgentNotFound, error.Code);

        var disabled = new ServiceCollection();
        disabled.AddScanner(o => { o.Endpoint = server.Url; o.ApiKey = "key"; o.Disabled = true; });
        var off = disabled.BuildServiceProvider().GetRequiredService<IScannerService>();
        await Assert.ThrowsAsync<InvalidOperationException>(() => off.GetScanSessionAsync(known));
    }
}
