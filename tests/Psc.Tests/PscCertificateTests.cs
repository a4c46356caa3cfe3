using Melsano.Amplia.Api.ManagedCertificates;
using Melsano.Amplia.Client;
using Melsano.Amplia.Client.CertificateManagement;
using Melsano.Psc.Site.Business;

namespace Psc.Tests;

/// <summary>
/// Changing the SMS number of a cloud certificate (031 CertificateService): Amplia confirms the code
/// sent to the new number; a wrong code is an answer for the app, not an error.
/// </summary>
public class PscCertificateTests
{
    private static CertificateService service(ConfirmSmsAuthNumberChangeResponse answer)
        => new(null!, null!, null!, null!, null!, null!, null!, null!, Fake<IAmpliaCertificateManagementService>.Create((m, a) =>
        {
            Assert.Equal(nameof(IAmpliaCertificateManagementService.ConfirmSmsAuthNumberChangeAsync), m.Name);
            return Task.FromResult(answer);
        }));

    [Fact]
    public async Task SmsNumberChangeConfirmation()
    {
        var session = new ManagedCertificateSmsAuthNumberChangeSession();
        Assert.True((await service(new ConfirmSmsAuthNumberChangeResponse { Success = true }).ConfirmSmsAuthNumberChangeAsync(session, "123456")).Success);

        var wrong = await service(new ConfirmSmsAuthNumberChangeResponse { Success = false, Failure = ConfirmSmsAuthNumberChangeFailures.WrongCode })
            .ConfirmSmsAuthNumberChangeAsync(session, "000000");
        Assert.False(wrong.Success);
        Assert.Equal(Melsano.Psc.Api.ManagedCertificates.ConfirmSmsAuthNumberChangeFailures.InvalidConfirmationCode, wrong.Failure);
    }
}
