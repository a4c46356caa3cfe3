using Melsano.Audit.Api;
using Melsano.Audit.Client;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Clients.Tests;

public class AuditTests
{
    /// <summary>
    /// Audit API stand-in: knows one organization, requires the API key as bearer token and answers
    /// an unknown one with the API's 422 error model.
    /// </summary>
    [Fact]
    public async Task SearchOrganization_FoundAndNotFoundMapsToAuditException()
    {
        var known = Guid.NewGuid();
        using var server = new LocalHttp((request, body) =>
        {
            if (request.Headers["Authorization"] != "Bearer key")
                return (401, "");
            var id = request.Url!.AbsolutePath.Split('/').Last();
            return id == known.ToString()
                ? (200, $"{{\"id\":\"{known}\",\"name\":\"Org\"}}")
                : (422, "{\"code\":\"OrganizationNotFound\",\"message\":\"Organization not found\"}");
        });
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["Audit:Endpoint"] = server.Url,
            ["Audit:ApiKey"] = "key",
        }).Build();
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddAudit().Configure(configuration.GetSection("Audit"));
        var audit = services.BuildServiceProvider().GetRequiredService<IAuditService>();

        var organization = await audit.SearchOrganizationByIdentifier(known);
        Assert.Equal("Org", organization.Name);

        var error = await Assert.ThrowsAsync<AuditException>(() => audit.SearchOrganizationByIdentifier(Guid.NewGuid()));
        Assert.Equal(ErrorCodes.OrganizationNotFound, error.Code);
        Assert.Equal("Organization not found", error.ErrorMessage);
    }
}
