using Melsano.Cloudhub.Api;
using Melsano.Cloudhub.Client;
using Melsano.Cloudhub.ClientCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Clients.Tests;

public class CloudhubTests
{
    /// <summary>
    /// Cloudhub stand-in: requires the API key as bearer token, knows the trust services "vault"
    /// (with a certificate for CPF 11111111111) and answers any other service with a 422 error model.
    /// </summary>
    [Fact]
    public async Task ServiceAvailability_AndUnknownServiceMapsToCloudhubApiException()
    {
        using var server = new LocalHttp((request, body) =>
        {
            if (request.Headers["Authorization"] != "Bearer key")
                return (401, "");
            var service = request.Url!.AbsolutePath.Split('/')[4];
            if (service != "vault")
                return (422, "{\"code\":\"ServiceNotFound\",\"message\":\"Service not found\"}");
            var found = request.QueryString["identifier"] == "11111111111" && request.QueryString["identifierType"] == "CPF";
            return (200, $"{{\"discoveryAvailable\":true,\"certificateFound\":{found.ToString().ToLowerInvariant()}}}");
        });
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["Cloudhub:Endpoint"] = server.Url,
            ["Cloudhub:ApiKey"] = "key",
        }).Build();
        var services = new ServiceCollection();
        services.AddCloudhub().Configure(configuration.GetSection("Cloudhub"));
        var cloudhub = services.BuildServiceProvider().GetRequiredService<ICloudhubService>();

        var known = await cloudhub.GetServiceAvailabilityAsync("vault", "11111111111", IdentifierTypes.CPF);
        Assert.True(known.DiscoveryAvailable);
        Assert.True(known.CertificateFound);
        var unknown = await cloudhub.GetServiceAvailabilityAsync("vault", "22222222222", IdentifierTypes.CPF);
        Assert.False(unknown.CertificateFound);

        var error = await Assert.ThrowsAsync<CloudhubApiException>(() => cloudhub.GetServiceAvailabilityAsync("other", "11111111111", IdentifierTypes.CPF));
        Assert.Equal("ServiceNotFound", error.CodeStr);
        Assert.Equal("Service not found", error.ErrorMessage);
    }
}
