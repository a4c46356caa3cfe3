using Melsano.Signer.Api;
using Melsano.Signer.Api.Dsr;
using Melsano.Signer.Site.Controllers;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Signer.Tests;

/// <summary>
/// Data subject requests through the site's controller: a subject found by e-mail gets a results link whose
/// results hold the user's data; an unknown subject is answered NotFound; only the plain request type is taken.
/// (Subjects are matched by e-mail where the CPF is a sign-in claim, by CPF where it is the username.)
/// </summary>
public class SiteDsrTests : SignerHostTests
{
    protected override string[] Settings => ["--Oidc:CpfClaim=cpf"];

    private static DsrRequestModel request(string email, DsrSubjectRequestType type = DsrSubjectRequestType.None)
        => new() { ApiVersion = "1", SubjectRequestType = type, SubjectIdentities = [new SubjectIdentityModel { IdentityType = DsrSubjectIdentityType.Email, IdentityValue = email }] };

    [Fact]
    public async Task AFoundSubjectsDataIsReturnedByItsRequestAndAnUnknownOneIsNotFound()
    {
        await addAsync(new Melsano.Signer.Site.Entities.Subscription { Id = Guid.NewGuid(), OwnerId = ana.Id, CreationDate = DateTimeOffset.Now, UpdateDate = DateTimeOffset.Now });
        using var scope = host.Services.CreateScope();
        var dsr = controller<DsrController>(scope);

        var found = await dsr.ProcessDsrRequest(request("ana@example.com"));
        Assert.Equal(DsrRequestStatus.Found, found.RequestStatus);
        Assert.Equal(found.SubjectRequestId, (await dsr.DsrRequestPolling(found.SubjectRequestId)).SubjectRequestId);
        Assert.Equal((ana.Id, "ana@example.com"), ((await dsr.GetUserInformations(found.SubjectRequestId)).Id, (await dsr.GetUserInformations(found.SubjectRequestId)).EmailAddress));

        Assert.Equal(DsrRequestStatus.NotFound, (await dsr.ProcessDsrRequest(request("nobody@example.com"))).RequestStatus);
        var refused = await Assert.ThrowsAnyAsync<Exception>(() => dsr.ProcessDsrRequest(request("ana@example.com", DsrSubjectRequestType.Access)));
        Assert.Contains(nameof(ErrorCodes.RIDIrequestfieldIsInvalid), refused.ToString());
    }

    [Fact]
    public async Task ARequestWithoutTheSubjectsEmailMatchesNoUser()
    {
        var bia = await addAsync(new Melsano.Signer.Site.Entities.User { Id = Guid.NewGuid(), Name = "Bia", Subject = "sub-bia" });
        await addAsync(new Melsano.Signer.Site.Entities.Subscription { Id = Guid.NewGuid(), OwnerId = bia.Id, CreationDate = DateTimeOffset.Now, UpdateDate = DateTimeOffset.Now });
        using var scope = host.Services.CreateScope();
        var dsr = controller<DsrController>(scope);

        var byCpf = new DsrRequestModel { ApiVersion = "1", SubjectRequestType = DsrSubjectRequestType.None, SubjectIdentities = [new SubjectIdentityModel { IdentityType = DsrSubjectIdentityType.CpfNumber, IdentityValue = "52998224725" }] };
        Assert.Equal(DsrRequestStatus.NotFound, (await dsr.ProcessDsrRequest(byCpf)).RequestStatus);
    }
}
