/*
 * Exercises the certificate and issue-procedure controllers on the hosted site from
 * AmpliaHostTests. Each test opens a DI scope and builds controllers with the base class's
 * controller helper. Test data is either seeded straight into the database (CAs, certificate rows,
 * blobs) or reached through the API (orders, secrets). Many paths are expected to end in
 * LicenseException, the point where the PKI SDK is reached without its licence. The assertions
 * before that point check validation, error codes, session headers and the state the site records.
 */
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.Certificates;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Api.IssueProcedure;
using Melsano.Amplia.Api.Orders;
using Melsano.Amplia.Api.Templates;
using Melsano.Amplia.Site.Controllers;
using Melsano.Amplia.Site.Entities;
using Melsano.Pki;
using Melsano.Amplia.Site.Classes;
using Melsano.Spa.Api;
using Certificate = Melsano.Amplia.Site.Entities.Certificate;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

namespace Amplia.Tests;

/// <summary>
/// Certificates (api/certificates) issued on orders of a CA, and the end user's issue procedure
/// (api/v4/issue-procedure) on the order's secret, up to where the licence stops the issue; the
/// approval, revocation and content link of a certificate as the site records it.
/// </summary>
public sealed class CertificatesTests : AmpliaHostTests
{
    // The end user's confirmation by SMS is left out (no SMS sender here); its codes are checked in ManagedCertificateTests' way.
    protected override string[] Settings => ["--Amplia:IssueProcedureConfirmationEnabled=false"];

    [Fact]
    public async Task IssueOnAnOrderStopsAtTheLicenceWhenTheCAsCertificateIsRead()
    {
        using var scope = host.Services.CreateScope();
        // The order comes from the base class helper, and its Id ties both issue requests below to
        // it.
        var order = await orderAsync(scope);
        var certificates = controller<CertificatesController>(scope);

        // Both issue routes, one with a CSR and one asking for a PKCS#12 under a password, get
        // past request handling and stop at the licence check.
        await Assert.ThrowsAsync<LicenseException>(() => certificates.Issue(new IssueCertificateRequest { OrderId = order.Id, Csr = "MAA=" }));
        await Assert.ThrowsAsync<LicenseException>(() => certificates.IssuePkcs12(new IssuePkcs12CertificateRequest { OrderId = order.Id, Password = "1234" }));

        // Neither failed issue leaves a certificate row behind, so the listing's total stays zero.
        Assert.Equal(0, (await certificates.List2(new PaginatedSearchParams())).TotalCount);
    }

    [Fact]
    public async Task EndUserStartsTheIssueProcedureWithTheOrdersSecretAndCompletesItUpToTheLicence()
    {
        using var scope = host.Services.CreateScope();
        var order = await orderAsync(scope);
        // GetSecret answers with a JsonResult whose Value is the order's secret string. The
        // procedure controllers below are built with role null, as an end user who holds only that
        // secret.
        var secret = (string)((JsonResult)await controller<OrdersController>(scope).GetSecret(order.Id)).Value!;
        var procedure = controller<IssueProcedureController>(scope, role: null);

        var start = await procedure.StartV4(new StartIssueProcedureRequest { Secret = secret });
        // A secret that matches no order fails with ErrorCodes.NotFound instead of starting a
        // procedure.
        var unknown = await Assert.ThrowsAsync<ApiException>(() => procedure.StartV4(new StartIssueProcedureRequest { Secret = "other" }));
        var complete = controller<IssueProcedureController>(scope, role: null);
        // The procedure's session state travels in the X-Issue-Session-State header. The value
        // StartV4 wrote to the first controller's response is copied into a fresh controller's
        // request, and this is how Complete finds the started procedure.
        complete.Request.Headers["X-Issue-Session-State"] = procedure.Response.Headers["X-Issue-Session-State"].First();

        Assert.True(start.Success);
        Assert.Equal(order.Id, start.Order.Id);
        Assert.Equal(ErrorCodes.NotFound, unknown.ErrorCode);
        // With the session header present, Complete goes as far as the licence.
        await Assert.ThrowsAsync<LicenseException>(() => complete.Complete(new CompleteIssueProcedureRequest { Csr = "MAA=" }));
        // A controller built without the header is refused with IssueProcedureStateMissing before
        // any issue work.
        var noSession = await Assert.ThrowsAsync<ApiException>(() => controller<IssueProcedureController>(scope, role: null).Complete(new CompleteIssueProcedureRequest()));
        Assert.Equal(ErrorCodes.IssueProcedureStateMissing, noSession.ErrorCode);
    }

    [Fact]
    public async Task PendingCertificateIsApprovedOnceRevokedOnceAndGivesAContentLink()
    {
        // The certificate row is added directly, flagged IsPendingApproval, so approval and
        // revocation act only on recorded state.
        var ca = await seedCAAsync("Issuing");
        var cert = await addAsync(new Certificate
        {
            Id = Guid.NewGuid(), CAId = ca.Id, Kind = CertificateKinds.PublicKey, SubjectName = "Ana Souza", SerialNumber = "1", ContentDigest = "", Keywords = [],
            DateIssued = DateTimeOffset.Now, DateEffective = DateTimeOffset.Now.AddDays(1), DateExpires = DateTimeOffset.Now.AddYears(1), IsPendingApproval = true,
        });
        using var scope = host.Services.CreateScope();
        var certificates = controller<CertificatesController>(scope);

        // Approve and revoke each succeed once. The second call of each is refused with its own
        // error code, which is checked below.
        await certificates.ApproveCertificate(cert.Id);
        var again = await Assert.ThrowsAsync<ApiException>(() => certificates.ApproveCertificate(cert.Id));
        await certificates.Revoke(cert.Id);
        var revoked = await Assert.ThrowsAsync<ApiException>(() => certificates.Revoke(cert.Id));
        var link = (string)((JsonResult)await certificates.GetContentDownloadLink(cert.Id)).Value!;

        Assert.Equal(ErrorCodes.CannotApproveCertificateNotPendingApproval, again.ErrorCode);
        Assert.Equal(ErrorCodes.CertificateAlreadyRevoked, revoked.ErrorCode);
        Assert.StartsWith($"/api/certificates/{cert.Id}/content", link);
        // Exactly one event is expected per successful action. Both sequences are ordered before
        // comparing, so the order in which events are returned does not matter.
        var events = await controller<EventsController>(scope).GetCertificateEvents(cert.Id);
        Assert.Equal(new[] { EventTypes.CertificateApproved, EventTypes.CertificateRevoked }.Order(), events.Select(e => e.Type).Order());
    }

    [Fact]
    // Reading a certificate through its format's route decodes it with the PKI SDK, which checks its licence first.
    public async Task IssuedCertificateReadThroughItsFormatsRouteStopsAtTheLicence()
    {
        var ca = await seedCAAsync("Issuing");
        // A self-signed certificate built with .NET's own APIs gives the stored blob well-formed
        // DER content. Reading it still has to go through the PKI SDK.
        using var rsa = System.Security.Cryptography.RSA.Create(2048);
        var content = new System.Security.Cryptography.X509Certificates.CertificateRequest("CN=amplia.example.com", rsa,
                System.Security.Cryptography.HashAlgorithmName.SHA256, System.Security.Cryptography.RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1)).RawData;
        var cert = await addAsync(new Certificate
        {
            Id = Guid.NewGuid(), CAId = ca.Id, Kind = CertificateKinds.PublicKey, Format = CertificateFormats.SSL, SubjectName = "amplia.example.com", SerialNumber = "2",
            ContentDigest = "", Keywords = [], DateIssued = DateTimeOffset.Now, DateEffective = DateTimeOffset.Now, DateExpires = DateTimeOffset.Now.AddYears(1),
        });
        using var scope = host.Services.CreateScope();
        // The content is stored in the Certificates folder under the certificate's Id, where the
        // SSL format route looks for it.
        await scope.ServiceProvider.GetRequiredService<Melsano.Amplia.Site.Services.BlobStorage>().PutAsync(BlobStorageFolders.Certificates, cert.Id, content);

        await Assert.ThrowsAsync<LicenseException>(() => controller<SslCertificatesController>(scope).Get(cert.Id));
    }
}
