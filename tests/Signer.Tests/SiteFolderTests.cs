using Melsano.Signer.Api;
using Melsano.Signer.Api.Folders;
using Melsano.Signer.Site.Controllers;
using Melsano.Spa.Api;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Signer.Tests;

/// <summary>
/// Folders through the site's controller: an organization's administrator creates one at the top level,
/// which the organization's list shows to the holders of its root folder role.
/// </summary>
public class SiteFolderTests : SignerHostTests
{
    [Fact]
    public async Task AnAdministratorCreatesATopLevelFolderThatTheRootFolderRoleLists()
    {
        using (var scope = host.Services.CreateScope())
            await controller<FoldersController>(scope).Create(new FolderCreateRequest { Name = "Contracts", OrganizationId = org.Id });

        using (var scope = host.Services.CreateScope())
        {
            var list = await controller<FoldersController>(scope, Roles.Administrator, Roles.RootFolder).List(new PaginatedSearchParams(), org.Id);
            Assert.Equal("Contracts", Assert.Single(list.Items).Name);
        }
    }
}
