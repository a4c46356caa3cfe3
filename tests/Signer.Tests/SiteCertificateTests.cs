/*
 * Drives CertificatesController and OrganizationContactsController in a scope of the test host,
 * and calls DocumentMarkService directly. The certificate test first shows an upload refused for
 * want of the PKI licence. It then seeds a certificate linked to Ana by hand and follows it
 * through listing, a signature image and deletion. The health data test writes data into a PDF and
 * reads it back from the output stream.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Certificates;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.HealthDocuments;
using Melsano.Signer.Api.Organizations.Contacts;
using Melsano.Signer.Api.SignatureImage;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Controllers;
using Melsano.Signer.Site.Classes;
using BlobStorage = Melsano.Signer.Site.Services.BlobStorage;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Api;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using UploadModel = Melsano.Signer.Api.UploadModel;

namespace Signer.Tests;

/// <summary>
/// A user's certificates and their signature images, an organization's contacts (through the site's
/// controllers), and the health document data a document's PDF carries.
/// </summary>
public class SiteCertificateTests : SignerHostTests
{
    [Fact]
    public async Task CertificateRegistrationStopsAtTheLicenceAndARegisteredOnesImageIsServedAndRemovedWithIt()
    {
        // A throwaway self-signed certificate valid from yesterday for one year. Only its DER
        // bytes are uploaded.
        using var rsa = RSA.Create(2048);
        var raw = new CertificateRequest("CN=Ana Cert", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1)).RawData;
        using var scope = host.Services.CreateScope();
        var blobs = scope.ServiceProvider.GetRequiredService<BlobStorage>();
        // Uploads are blobs in the Uploads folder, named by the ids that the requests below refer
        // to.
        await blobs.PutAsync(BlobStorageFolders.Uploads, "cert-upload", raw);
        await blobs.PutAsync(BlobStorageFolders.Uploads, "image-upload", new byte[] { 1, 2, 3 });
        var certificates = controller<CertificatesController>(scope);

        // Decoding the upload is the PKI SDK's work: without its licence the certificate is refused.
        var refused = await Assert.ThrowsAnyAsync<Melsano.Spa.Engine.ApiException<ErrorCodes>>(() =>
            certificates.Post(new CreateCertificateRequest { Certificate = new UploadModel { Id = "cert-upload" } }));
        Assert.IsType<Melsano.Pki.LicenseException>(refused.InnerException);

        // Seeded directly because the upload path is refused. The CertificateUser row links it to
        // Ana so that List returns it.
        var cert = await addAsync(new Certificate { Id = Guid.NewGuid(), HolderName = "Ana Cert", Thumbprint = "thumb", ValidityEndDate = DateTimeOffset.Now.AddYears(1) });
        await addAsync(new CertificateUser { Id = Guid.NewGuid(), CertificateId = cert.Id, UserId = ana.Id });
        Assert.Equal("Ana Cert", Assert.Single(await certificates.List()).HolderName);
        // The image points at the blob stored as image-upload, and its info is found below by the
        // certificate's thumbprint.
        await certificates.UpdateSignatureImage(cert.Id, new SignatureImageUpdateRequest { Name = "mine", ImageStorageId = "image-upload", MimeType = "image/png" });
        Assert.Equal("mine", (await certificates.CertificateSignatureImageInfo(new SignatureImageTicketRequest { CertificateThumbprint = "thumb" })).Name);

        await certificates.Delete(cert.Id);
        Assert.Empty(await certificates.List());
        var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
        // Deleting removed the certificate from Ana's list and its signature image, yet the
        // certificate row itself remains.
        Assert.False(await db.SignatureImages.AnyAsync(i => i.Name == "mine"));
        Assert.True(await db.Certificates.AnyAsync(c => c.Id == cert.Id));
    }

    [Fact]
    public async Task ContactIsCreatedInTheOrganizationAndListedAndAnOverlongDescriptionIsRefused()
    {
        using var scope = host.Services.CreateScope();
        var contacts = controller<OrganizationContactsController>(scope);

        // A 501-character description is refused. The same contact with a short description is
        // then created.
        await Assert.ThrowsAnyAsync<Melsano.Spa.Engine.ApiException<ErrorCodes>>(() =>
            contacts.CreateAsync(new CreateContactRequest { Name = "Caio", EmailAddress = "caio@example.com", Description = new string('x', 501) }, org.Id));
        var created = await contacts.CreateAsync(new CreateContactRequest { Name = "Caio", EmailAddress = "caio@example.com", Description = "supplier" }, org.Id);

        var listed = await contacts.ListAsync(new PaginatedSearchParams(), org.Id);
        Assert.Equal(created.Id, Assert.Single(listed.Items).Id);
        Assert.Equal("supplier", (await contacts.GetAsync(created.Id, org.Id)).Description);
    }

    [Fact]
    public void HealthDocumentDataWrittenIntoThePdfIsReadBackAndAPdfWithoutItIsRefused()
    {
        using var scope = host.Services.CreateScope();
        var marks = scope.ServiceProvider.GetRequiredService<DocumentMarkService>();
        var data = new HealthDocumentData
        {
            Professional = new HealthProfessionalModel { Id = "12345", Region = "SP" },
            Items = [new HealthItemModel { Name = "Dipyrone", Description = "500 mg" }],
        };
        // Receives the filled PDF, which is then read back.
        var output = new MemoryStream();

        marks.FillFieldsAndMetadata(new MemoryStream(pdf()), output, null, new DocumentAdditionalInfoData { HealthData = data });

        var read = marks.ReadHealthDocumentData(output);
        Assert.Equal(("12345", "SP"), (read.Professional.Id, read.Professional.Region));
        Assert.Equal("500 mg", Assert.Single(read.Items).Description);
        // A PDF never filled with health data is refused.
        Assert.ThrowsAny<Melsano.Spa.Engine.ApiException<ErrorCodes>>(() => marks.ReadHealthDocumentData(new MemoryStream(pdf())));
    }
}
