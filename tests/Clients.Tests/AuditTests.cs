/*
 * Tests the audit client against a local AuditServer that accepts the key "key". The client is
 * configured through an in-memory "Audit" section. An organization created with a fresh identifier
 * must be found by that identifier with the same Id and Name. An unknown identifier must raise an
 * AuditException that carries the OrganizationNotFound code and its message.
 */
using Melsano.Audit.Api;
using Melsano.Audit.Api.Organizations;
using Melsano.Audit.Client;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using StandIns;

namespace Clients.Tests;

public class AuditTests
{
    [Fact]
    public async Task Organization_CreatedThenFoundByIdentifier_UnknownMapsToAuditException()
    {
        // The server's key must match the ApiKey configured below.
        using var server = new AuditServer("key");
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["Audit:Endpoint"] = server.Url,
            ["Audit:ApiKey"] = "key",
        }).Build();
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddAudit().Configure(configuration.GetSection("Audit"));
        var audit = services.BuildServiceProvider().GetRequiredService<IAuditService>();

        var identifier = Guid.NewGuid();
        var created = await audit.CreateOrganization(new OrganizationCreateRequest { Identifier = identifier, Name = "Org", Key = "org" });
        var found = await audit.SearchOrganizationByIdentifier(identifier);
        Assert.Equal(created.Id, found.Id);
        Assert.Equal("Org", found.Name);

        // This new GUID was never created, so the search cannot find it.
        var error = await Assert.ThrowsAsync<AuditException>(() => audit.SearchOrganizationByIdentifier(Guid.NewGuid()));
        Assert.Equal(ErrorCodes.OrganizationNotFound, error.Code);
        Assert.Equal("Organization not found", error.ErrorMessage);
    }
}
