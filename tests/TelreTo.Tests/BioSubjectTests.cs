/*
 * Checks bio subjects on a hosted app through controllers built from scopes, some built with the
 * Viewer role to show the role checks. Where a call is meant to pass the role check, the test
 * sends a request that then fails on data, so the expected ApiException code proves the check was
 * passed. Deletion goes through BioSubjectsService and leaves the row in place with a deletion
 * date. A separate class checks alphanumeric CNPJ validation in Util with no host.
 */
using Melsano.Spa.Engine.Authorization;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Bio;
using Melsano.TelreTo.Api.Bio.Authentications;
using Melsano.TelreTo.Api.Bio.Identifications;
using Melsano.TelreTo.Api.Bio.Subjects;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard;
using Melsano.TelreTo.Site.Controllers;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services.Bio;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace TelreTo.Tests;

/// <summary>
/// Subjects: found by identifier through BioSubjectsController; a deleted subject (kept, marked
/// deleted by the subjects service) is left out of the search, while the list still shows it as
/// deleted. Deletion and identification documents are the Admin's, 2D authentication the bio readers'.
/// </summary>
public class BioSubjectTests : TelreToHostTests
{
    /// <summary>
    /// Caps a subject list page at 100, which the list test goes one over.
    /// </summary>
    protected override string[] Settings => ["--Bio:MaxAllowedSubjectListLimit=100"];

    [Fact]
    public async Task Subject_is_found_by_identifier_and_deleted_subjects_leave_the_search()
    {
        var kept = await addAsync(new BioSubject { Id = Guid.NewGuid(), SubscriptionId = subscription.Id, Identifier = "52998224725", DateCreated = DateTimeOffset.UtcNow });
        var gone = await addAsync(new BioSubject { Id = Guid.NewGuid(), SubscriptionId = subscription.Id, Identifier = "11144477735", DateCreated = DateTimeOffset.UtcNow });

        using var scope = host.Services.CreateScope();
        var subjects = controller<BioSubjectsController>(scope);
        Assert.Equal(kept.Id, (await subjects.GetByIdentifier("52998224725")).Id);
        // With nullExpected, an unknown identifier gives null instead of an error.
        Assert.Null(await subjects.GetByIdentifier("00000000000", nullExpected: true));
        Assert.Equal("52998224725", (await subjects.Get(kept.Id)).Identifier);

        // The subject is loaded through the same service before DeleteSubjectAsync is given it.
        await scope.ServiceProvider.GetRequiredService<BioSubjectsService>().DeleteSubjectAsync(await scope.ServiceProvider.GetRequiredService<BioSubjectsService>().GetRequiredBioSubjectAsync(gone.Id));

        // Default search parameters: the deleted subject is the only one missing from the result.
        var found = await subjects.Search(new BioSubjectSearchParams());
        Assert.Equal([kept.Id], found.Items.Select(s => s.Id));
        var listed = await subjects.List(new ListBioSubjectsPaginatedRequest { Limit = 10 });
        // The list keeps the deleted subject and flags it Deleted.
        Assert.Contains(listed.Items, s => s.Id == gone.Id && s.Deleted);
        // a page over the configured maximum is refused, not clamped
        await Assert.ThrowsAsync<ApiException>(() => subjects.List(new ListBioSubjectsPaginatedRequest { Limit = 101 }));

        // a subject is read by the roles that read bio sessions, not by a viewer
        using var viewerScope = host.Services.CreateScope();
        // The controller built with the Viewer role refuses the read with ForbiddenException.
        await Assert.ThrowsAsync<ForbiddenException>(() => controller<BioSubjectsController>(viewerScope, Roles.Viewer).Get(kept.Id));
    }

    [Fact]
    public async Task Admin_deletes_a_subject_and_reads_its_identification_document_a_viewer_neither()
    {
        var subject = await addAsync(new BioSubject { Id = Guid.NewGuid(), SubscriptionId = subscription.Id, Identifier = "52998224725", DateCreated = DateTimeOffset.UtcNow });
        using var viewerScope = host.Services.CreateScope();
        var viewer = controller<BioSubjectsController>(viewerScope, Roles.Viewer);
        await Assert.ThrowsAsync<ForbiddenException>(() => viewer.GetIdentificationDocumentBySubjectId(subject.Id));
        await Assert.ThrowsAsync<ForbiddenException>(() => viewer.Delete(subject.Id));

        using var scope = host.Services.CreateScope();
        var admin = controller<BioSubjectsController>(scope);
        // past the check: the subject has no document
        Assert.Equal(ErrorCodesV2.BioSubjectIdentificationDocumentNotFound, (await Assert.ThrowsAsync<ApiException>(() => admin.GetIdentificationDocumentBySubjectId(subject.Id))).ErrorCode);
        await admin.Delete(subject.Id);

        // FindAsync still finds the row after deletion; DateDeleted is what marks it.
        Assert.NotNull((await dbAsync(db => db.BioSubjects.FindAsync(subject.Id).AsTask()))!.DateDeleted);
    }

    [Fact]
    public async Task Subject_2d_authentication_passes_the_check_for_a_session_reader_and_refuses_a_viewer()
    {
        var request = new BioAuthenticationRequest { Subject = new BioSubjectReference { Identifier = "52998224725" }, FaceImage = new() };
        using var viewerScope = host.Services.CreateScope();
        await Assert.ThrowsAsync<ForbiddenException>(() => controller<BioAuthenticationsController>(viewerScope, Roles.Viewer).Authenticate(request));

        using var scope = host.Services.CreateScope();
        // past the check: no subject of that identifier
        var refusal = await Assert.ThrowsAsync<ApiException>(() => controller<BioAuthenticationsController>(scope, Roles.CredentialRequester).Authenticate(request));
        Assert.Equal(ErrorCodesV2.BioSubjectNotFound, refusal.ErrorCode);
    }

    [Fact]
    public async Task Identification_on_a_server_without_identifications_is_refused_and_stores_no_session()
    {
        using var scope = host.Services.CreateScope();
        // A few bytes labelled image/jpeg are enough, since the expected refusal is about the
        // server setting.
        var request = new BioIdentificationRequest { FaceImage = new() { Content = [0xFF, 0xD8, 0xFF, 0xD9], ContentType = "image/jpeg" } };
        var refusal = await Assert.ThrowsAsync<ApiException>(() => controller<BioIdentificationsController>(scope).Identify(request));
        Assert.Equal(ErrorCodesV2.BioIdentificationsNotEnabled, refusal.ErrorCode);
        // The refusal leaves no identification session in the database.
        Assert.False(await dbAsync(db => db.BioSessions.OfType<BioIdentificationSession>().AnyAsync()));
    }
}

public class SubjectIdentifierTests
{
    [Fact]
    public void Alphanumeric_cnpj_with_right_check_digits_is_valid()
    {
        // letters count as their ASCII code minus 48 (A = 17)
        Assert.True(Melsano.TelreTo.Site.Classes.Util.IsValidCnpjIgnoringCaseAndPunctuation("12.abc.345/01de-35", out var cnpj));
        // Punctuation is dropped and letters are upper-cased, leaving the 14 characters that are
        // validated.
        Assert.Equal("12ABC34501DE35", cnpj);
    }
}
