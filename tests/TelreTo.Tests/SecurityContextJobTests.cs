/*
 * Drives SecurityContextsController in DI scopes of the shared test host. It creates security
 * contexts, finds one in the paginated list, and reads a context's full model after inserting a
 * trusted root row directly. Two steps use the database together: the API creates the context,
 * then the test adds the item by hand, because decoding a certificate through the service is not
 * possible without the PKI SDK licence.
 */
using Melsano.TelreTo.Site.ClientAppApi.SearchParams;
using Melsano.TelreTo.Site.ClientAppApi.SecurityContexts;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Controllers;
using Melsano.TelreTo.Site.Entities;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace TelreTo.Tests;

/// <summary>
/// Security contexts: one made through the API is listed among the subscription's contexts; its full model
/// shows its trusted roots.
/// </summary>
public class SecurityContextJobTests : TelreToHostTests
{
    [Fact]
    public async Task Security_context_created_through_the_api_is_listed()
    {
        using var scope = host.Services.CreateScope();
        var contexts = controller<SecurityContextsController>(scope);

        // PkiBrazil is set as an additional standard arbitrator.
        var created = await contexts.CreateSecurityContext(new SecurityContextData { Name = "Partners", AdditionalStandardArbitrators = new StandardArbitratorsModel { PkiBrazil = true } });
        var listed = await contexts.GetSecurityContexts(new PaginatedSearchByDateParams());

        Assert.True(created.Success);
        // Checked with Contains rather than Single, so other contexts of the subscription in the
        // list do not fail the test.
        Assert.Contains(listed.Items, c => c.Id == created.Model.Id && c.Name == "Partners");
    }

    [Fact]
    public async Task Full_model_of_a_security_context_shows_its_trusted_roots()
    {
        using var scope = host.Services.CreateScope();
        var contexts = controller<SecurityContextsController>(scope);
        var created = await contexts.CreateSecurityContext(new SecurityContextData { Name = "Roots", AdditionalStandardArbitrators = new StandardArbitratorsModel() });
        // As SecurityContextService stores a root added on create or update (its decoding stops at the PKI SDK licence here).
        var root = new Certificate { Id = Guid.NewGuid(), ThumbprintSha1 = new string('a', 40), ThumbprintSha256 = new string('b', 64), Subject = "Root", SubjectDN = "CN=Root", Issuer = "Root", IssuerDN = "CN=Root", ValidityStart = DateTimeOffset.Now, ValidityEnd = DateTimeOffset.Now.AddYears(1) };
        // The row links the certificate to the created context as a TrustedRoot item, the type the
        // full model lists under TrustedRoots.
        await addAsync(new SecurityContextItem { Id = Guid.NewGuid(), SecurityContextId = created.Model.Id, Certificate = root, Type = SecurityContextItemTypes.TrustedRoot });

        // This call uses a controller acting with the root Admin role.
        var model = await controller<SecurityContextsController>(scope, rootRole: RootRoles.Admin).Get(created.Model.Id);

        // The expected value is the 64-character SHA-256 thumbprint given to the certificate
        // above.
        Assert.Equal(new string('b', 64), Assert.Single(model.TrustedRoots).ThumbprintSHA256);
    }
}
