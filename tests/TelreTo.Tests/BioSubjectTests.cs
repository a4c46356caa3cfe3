using Melsano.Spa.Engine.Authorization;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Bio.Subjects;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard;
using Melsano.TelreTo.Site.Controllers;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services.Bio;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace TelreTo.Tests;

/// <summary>
/// Subjects: found by identifier through BioSubjectsController; a deleted subject (kept, marked
/// deleted by the subjects service) is left out of the search, while the list still shows it as
/// deleted.
/// </summary>
public class BioSubjectTests : TelreToHostTests
{
    protected override string[] Settings => ["--Bio:MaxAllowedSubjectListLimit=100"];

    [Fact]
    public async Task Subject_is_found_by_identifier_and_deleted_subjects_leave_the_search()
    {
        var kept = await addAsync(new BioSubject { Id = Guid.NewGuid(), SubscriptionId = subscription.Id, Identifier = "52998224725", DateCreated = DateTimeOffset.UtcNow });
        var gone = await addAsync(new BioSubject { Id = Guid.NewGuid(), SubscriptionId = subscription.Id, Identifier = "11144477735", DateCreated = DateTimeOffset.UtcNow });

        using var scope = host.Services.CreateScope();
        var subjects = controller<BioSubjectsController>(scope);
        Assert.Equal(kept.Id, (await subjects.GetByIdentifier("52998224725")).Id);
        Assert.Null(await subjects.GetByIdentifier("00000000000", nullExpected: true));
        Assert.Equal("52998224725", (await subjects.Get(kept.Id)).Identifier);

        await scope.ServiceProvider.GetRequiredService<BioSubjectsService>().DeleteSubjectAsync(await scope.ServiceProvider.GetRequiredService<BioSubjectsService>().GetRequiredBioSubjectAsync(gone.Id));

        var found = await subjects.Search(new BioSubjectSearchParams());
        Assert.Equal([kept.Id], found.Items.Select(s => s.Id));
        var listed = await subjects.List(new ListBioSubjectsPaginatedRequest { Limit = 10 });
        Assert.Contains(listed.Items, s => s.Id == gone.Id && s.Deleted);
        // a page over the configured maximum is refused, not clamped
        await Assert.ThrowsAsync<ApiException>(() => subjects.List(new ListBioSubjectsPaginatedRequest { Limit = 101 }));

        // a subject is read by the roles that read bio sessions, not by a viewer
        using var viewerScope = host.Services.CreateScope();
        await Assert.ThrowsAsync<ForbiddenException>(() => controller<BioSubjectsController>(viewerScope, Roles.Viewer).Get(kept.Id));
    }
}
