/*
 * Creates a security context through the controller and lists the subscription's contexts with
 * default paging. The new context must appear with its id and name.
 */
using Melsano.TelreTo.Site.ClientAppApi.SearchParams;
using Melsano.TelreTo.Site.ClientAppApi.SecurityContexts;
using Melsano.TelreTo.Site.Controllers;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace TelreTo.Tests;

/// <summary>Security contexts: one made through the API is listed among the subscription's contexts.</summary>
public class SecurityContextJobTests : TelreToHostTests
{
    [Fact]
    public async Task Security_context_created_through_the_api_is_listed()
    {
        using var scope = host.Services.CreateScope();
        var contexts = controller<SecurityContextsController>(scope);

        // The create call returns a wrapper holding a Success flag and the saved Model, whose Id
        // is then searched for in the list.
        var created = await contexts.CreateSecurityContext(new SecurityContextData { Name = "Partners", AdditionalStandardArbitrators = new StandardArbitratorsModel { PkiBrazil = true } });
        var listed = await contexts.GetSecurityContexts(new PaginatedSearchByDateParams());

        Assert.True(created.Success);
        Assert.Contains(listed.Items, c => c.Id == created.Model.Id && c.Name == "Partners");
    }
}
