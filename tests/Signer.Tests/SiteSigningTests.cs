using System.Net;
using System.Text;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Services.Csc;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Xunit;

namespace Signer.Tests;

/// <summary>
/// Remote (CSC) signing rules, against a local listener standing in for the CSC provider.
/// </summary>
public class SiteSigningTests
{
    [Fact]
    public async Task CscClientTokenIsAskedOnceAndReusedUntilNearItsExpiry()
    {
        var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        var requests = new List<string>();
        var serving = Task.Run(async () =>
        {
            while (true)
            {
                var context = await listener.GetContextAsync();
                requests.Add(await new StreamReader(context.Request.InputStream).ReadToEndAsync());
                var body = Encoding.UTF8.GetBytes("{\"access_token\":\"t" + requests.Count + "\",\"token_type\":\"Bearer\",\"expires_in\":3600}");
                await context.Response.OutputStream.WriteAsync(body);
                context.Response.Close();
            }
        });
        var authenticator = new CscClientAuthenticator(new ServiceCollection().AddHttpClient().BuildServiceProvider().GetRequiredService<IHttpClientFactory>(),
            Options.Create(new GeneralConfig()), NullLogger<CscClientAuthenticator>.Instance);
        var config = new CscServiceConfig { Endpoint = new Uri($"http://127.0.0.1:{port}/"), ClientId = "app", ClientSecret = "s3cret" };

        var first = await authenticator.GetClientTokenAsync(config);
        var second = await authenticator.GetClientTokenAsync(config);

        Assert.Equal("t1", first!.Token);
        Assert.Same(first, second);
        Assert.Equal(["grant_type=client_credentials&client_id=app&client_secret=s3cret"], requests);
        Assert.InRange(first.ExpiresOn - DateTimeOffset.Now, TimeSpan.FromMinutes(59), TimeSpan.FromMinutes(60));
    }
}
