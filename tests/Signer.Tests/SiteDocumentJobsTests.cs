/*
 * Exercises the documents controller end to end inside the shared test host. Each test opens a
 * scope, takes a controller with the root Admin role and uploads blobs into the Uploads folder.
 * Where a document is needed, it creates one with a single step-1 approver. The host does not
 * process jobs, so tests that queue one read it back from Hangfire's monitoring API. They then
 * resolve and run that job themselves in a fresh scope, which checks both the queuing and the
 * job's effect on the database.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Hangfire;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Signature;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Controllers;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Jobs;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Authentication;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using BlobStorage = Melsano.Signer.Site.Services.BlobStorage;
using ErrorCodes = Melsano.Signer.Api.ErrorCodes;

namespace Signer.Tests;

/// <summary>
/// The documents controller's fast signature, share link, posted files, scheduled expiration, ticket refresh, new
/// version and spreadsheet generation, as the site's host joins them: Ana's contract waits on Bia's approval.
/// </summary>
public class SiteDocumentJobsTests : SignerHostTests
{
    /// <summary>
    /// Extra setting passed to the base host, switching signature types on for every test in this
    /// class.
    /// </summary>
    protected override string[] Settings => ["--SignatureTypes:Enabled=true"];

    /// <summary>
    /// Set by contractAsync and by the spreadsheet test so later steps can use the approver's id
    /// and email address; it is null until then.
    /// </summary>
    private User bia = null!;

    /// <summary>
    /// Adds the approver user, uploads a PDF under "upload-1" and creates a document with that one
    /// file and a step-1 approver. Create returns one entry per file, so Assert.Single also checks
    /// that exactly one document was made. Call it at most once per scope, since it always reuses
    /// the same upload id and adds a new user.
    /// </summary>
    private async Task<Guid> contractAsync(IServiceScope scope, DocumentsController documents)
    {
        bia = await addAsync(new User { Id = Guid.NewGuid(), Name = "Bia", Subject = "sub-bia", EmailAddress = "bia@example.com" });
        await upload(scope, "upload-1", pdf());
        return Assert.Single(await documents.Create(new CreateDocumentRequest
        {
            OrganizationId = org.Id,
            Files = [file("upload-1")],
            FlowActions = [new FlowActionCreateModel { Type = FlowActionType.Approver, Step = 1, User = new ParticipantUserModel { Id = bia.Id, Name = bia.Name, Email = bia.EmailAddress } }],
            Observers = [],
        })).DocumentId;
    }

    /// <summary>
    /// Name is the id plus ".pdf": "upload-2" becomes "upload-2.pdf", which the new-version test
    /// expects as the document's filename.
    /// </summary>
    private static FileUploadModel file(string id) => new() { Id = id, Name = id + ".pdf", DisplayName = id, ContentType = "application/pdf" };

    /// <summary>
    /// The controller reads files from the Uploads folder by the id named in the request, so they
    /// must be put there under that id first.
    /// </summary>
    private static Task upload(IServiceScope scope, string id, byte[] content)
        => scope.ServiceProvider.GetRequiredService<BlobStorage>().PutAsync(BlobStorageFolders.Uploads, id, content);

    /// <summary>
    /// The root Admin role is set on the controller's user so that every action in these tests
    /// passes authorization.
    /// </summary>
    private DocumentsController documents(IServiceScope scope)
    {
        var c = controller<DocumentsController>(scope);
        c.User.SetRootRole(RootRoles.Admin);
        return c;
    }

    [Fact]
    public async Task AFastSignatureWithTheSignersCertificateStopsAtThePkiSdkLicenceAndOneWithAnHsmNeedsTheHsm()
    {
        using var scope = host.Services.CreateScope();
        await upload(scope, "upload-1", pdf());
        // A throwaway 2048-bit key and a self-signed certificate valid from yesterday to tomorrow,
        // so the certificate's dates are not what makes the call fail.
        using var key = RSA.Create(2048);
        var certificate = new CertificateRequest("CN=Ana", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));

        // The certificate path reaches the PKI SDK, which refuses to run under the host's licence;
        // the controller reports BadCertificate with the licence exception as the inner exception.
        var refused = await Assert.ThrowsAnyAsync<ApiException<ErrorCodes>>(() => documents(scope).StartFastSignature(new StartFastSignatureRequest
        {
            Certificate = certificate.RawData,
            File = new SignatureFileModel { Id = "upload-1", Name = "a.pdf", DisplayName = "A", ContentType = "application/pdf" },
        }));
        Assert.Equal(ErrorCodes.BadCertificate, refused.ErrorCode);
        Assert.IsType<Melsano.Pki.LicenseException>(refused.InnerException);
        // With no HSM enabled in the host, the HSM path fails with HsmNotEnabled even though the
        // certificate id is a random one.
        var hsm = await Assert.ThrowsAnyAsync<ApiException<ErrorCodes>>(() => documents(scope).HsmFastSignature(new HsmFastSignatureRequest
        {
            OrganizationId = org.Id,
            CertificateId = Guid.NewGuid(),
            File = new SignatureFileModel { Id = "upload-1", Name = "a.pdf", DisplayName = "A", ContentType = "application/pdf" },
        }));
        Assert.Equal(ErrorCodes.HsmNotEnabled, hsm.ErrorCode);
    }

    [Fact]
    public async Task AShareLinkIsTheDocumentsDownloadTicketRecordedAsShared()
    {
        using var scope = host.Services.CreateScope();
        var controller = documents(scope);
        var id = await contractAsync(scope, controller);

        var link = await controller.GetShareLink(id, new ShareLinkRequest { Type = DocumentTicketType.Signatures });

        // The URL is the document's signatures download route, and a GenerateShareLink event is
        // stored against the document's id.
        Assert.Contains($"/api/documents/{id}/signatures", link.Url);
        var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
        Assert.Contains(await db.Events.Where(e => e.EntityId == id).ToListAsync(), e => e.Type == EventTypes.GenerateShareLink);
    }

    [Fact]
    public async Task PostedFilesAreTheDocumentsResultFiles()
    {
        using var scope = host.Services.CreateScope();
        var controller = documents(scope);
        var id = await contractAsync(scope, controller);
        // A plain-text upload rather than a PDF; posted files are kept as result files of the
        // document.
        await upload(scope, "result-1", System.Text.Encoding.UTF8.GetBytes("receipt"));

        // PostFiles returns one id per posted file, and GetFileTicket accepting that id with a
        // non-null Location shows the file can be downloaded.
        var fileId = Assert.Single(await controller.PostFiles(id, new PostDocumentFilesRequest
        {
            Files = [new FileUploadModel { Id = "result-1", Name = "receipt.txt", DisplayName = "Receipt", ContentType = "text/plain" }],
        }));

        Assert.NotNull((await controller.GetFileTicket(id, fileId, false, null)).Location);
    }

    [Fact]
    public async Task AScheduledExpirationRunsTheSitesExpirationJobAtItsDate()
    {
        using var scope = host.Services.CreateScope();
        var controller = documents(scope);
        var id = await contractAsync(scope, controller);
        var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
        (await db.Documents.FindAsync(id))!.ExpirationDate = DateTimeOffset.Now.AddDays(-1);
        await db.SaveChangesAsync();

        var at = DateTimeOffset.Now.AddHours(1);
        await controller.ScheduleExpirationJob(new ScheduleExpireDocumentsRequest { DocumentIds = [id], ExpirationDate = at });

        // Exactly one scheduled job must be an IExpireDocumentJob. Its enqueue time must fall
        // within five seconds either side of the requested time, compared in UTC.
        var job = Assert.Single(JobStorage.Current.GetMonitoringApi().ScheduledJobs(0, 100), j => j.Value.Job.Type == typeof(IExpireDocumentJob)).Value;
        Assert.InRange(job.EnqueueAt, at.UtcDateTime.AddSeconds(-5), at.UtcDateTime.AddSeconds(5));
        using var jobScope = host.Services.CreateScope();
        // Runs the job directly with its first stored argument, as Hangfire would at the due time,
        // because background processing is off.
        await jobScope.ServiceProvider.GetRequiredService<IExpireDocumentJob>().RunExpireDocumentAsync((string)job.Job.Args[0], JobCancellationToken.Null);
        Assert.Equal(DocumentStatus.Expired, (await jobScope.ServiceProvider.GetRequiredService<AppDbContext>().Documents.FindAsync(id))!.Status);
    }

    [Fact]
    public async Task AnExpiredTicketIsRefreshedByNotifyingItsParticipantAgain()
    {
        using var scope = host.Services.CreateScope();
        var controller = documents(scope);
        var id = await contractAsync(scope, controller);
        var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
        var approver = await db.Approvers.SingleAsync(a => a.DocumentId == id);
        // Issues an email ticket for the approver whose validity ended a year ago, so the refresh
        // has an expired ticket to act on.
        var ticket = await scope.ServiceProvider.GetRequiredService<IFlowActionTicketProvider>()
            .IssueEmailTicketAsync(approver.Id, bia.EmailAddress, null, DateTimeOffset.Now.AddYears(-1));
        // Notification count before the refresh; refreshing must add exactly one for this
        // document.
        var before = await db.Notifications.CountAsync(n => n.DocumentId == id);

        await controller.RefreshTicket(ticket);

        Assert.Equal(before + 1, await db.Notifications.CountAsync(n => n.DocumentId == id));
    }

    [Fact]
    public async Task ANewVersionReplacesTheFileAndAnEnvelopesVersionIsRefusedForADocument()
    {
        using var scope = host.Services.CreateScope();
        var controller = documents(scope);
        var id = await contractAsync(scope, controller);
        await upload(scope, "upload-2", pdf());

        await controller.AddVersion(id, new DocumentAddVersionRequest { File = file("upload-2") });

        // Reads in a new scope so the values come from the database and not from entities the
        // controller's context is still tracking.
        using (var reader = host.Services.CreateScope())
        {
            var db = reader.ServiceProvider.GetRequiredService<AppDbContext>();
            // Version goes from 1 to 2 and the filename becomes the new upload's name, while both
            // versions remain as rows.
            Assert.Equal((2, "upload-2.pdf"), await db.Documents.Where(d => d.Id == id).Select(d => new ValueTuple<int, string>(d.Version, d.Filename)).SingleAsync());
            Assert.Equal(2, await db.DocumentVersions.CountAsync(v => v.DocumentId == id));
        }
        // On the same document, envelope versioning is refused because the document was created as
        // a plain document.
        var refused = await Assert.ThrowsAnyAsync<ApiException<ErrorCodes>>(() => controller.EnvelopeAddVersion(id, new EnvelopeAddVersionRequest { Files = [file("upload-2")] }));
        Assert.Equal(ErrorCodes.DocumentIsNotEnvelope, refused.ErrorCode);
    }

    [Fact]
    public async Task ASpreadsheetIsValidatedRowByRowAndItsQueuedGenerationMakesADocumentPerRow()
    {
        using var scope = host.Services.CreateScope();
        var controller = documents(scope);
        // Semicolon-separated CSV with a header of approver columns and two data rows; the second
        // row's email is malformed.
        await upload(scope, "data-1", System.Text.Encoding.UTF8.GetBytes("Approver_1.Name;Approver_1.Identifier;Approver_1.Email\nBia;52998224725;bia@example.com\nCai;52998224725;not-an-email\n"));
        var data = new Melsano.Signer.Api.UploadModel { Id = "data-1", Name = "data.csv", ContentType = "text/csv" };

        var validation = await controller.ValidateGenerateFile(data);
        // The file as a whole is invalid and its flow columns are detected, but the first row
        // passes. Every error of the single failing row starts with "files[2]".
        Assert.Equal((false, true, true), (validation.IsValid, validation.HasFlowData, validation.Result[0].IsValid));
        Assert.All(Assert.Single(validation.Result, r => !r.IsValid).Errors, e => Assert.StartsWith("files[2]", e));

        // The participants of the generated documents are given by account (no sign-in service resolves identifiers here).
        bia = await addAsync(new User { Id = Guid.NewGuid(), Name = "Bia", Subject = "sub-bia", EmailAddress = "bia@example.com" });
        // A data file with one row and no flow columns, so the approver comes from the request
        // instead.
        await upload(scope, "data-2", System.Text.Encoding.UTF8.GetBytes("Client\nAcme\n"));
        await upload(scope, "template-1", pdf());
        var request = new GenerateDocumentsRequest
        {
            OrganizationId = org.Id,
            DataFile = new Melsano.Signer.Api.UploadModel { Id = "data-2", Name = "data.csv", ContentType = "text/csv" },
            TemplateFile = new Melsano.Signer.Api.UploadModel { Id = "template-1", Name = "t.pdf", ContentType = "application/pdf" },
            FlowActions = [new FlowActionCreateModel { Type = FlowActionType.Approver, Step = 1, User = new ParticipantUserModel { Id = bia.Id, Name = bia.Name, Email = bia.EmailAddress } }],
            Observers = [],
        };
        // Generate returns straight away with an id. The job is queued on the Critical queue with
        // that id as its second argument.
        var generation = await controller.Generate(request);

        Assert.Contains(JobStorage.Current.GetMonitoringApi().EnqueuedJobs(HangfireQueues.Critical, 0, 100), j => j.Value.Job.Type == typeof(IGenerateDocumentsJob) && (Guid)j.Value.Job.Args[1] == generation.Id);
        using var jobScope = host.Services.CreateScope();
        // Running the job with the same request and id must create exactly one document for the
        // organization, one per data row. Its single flow action must be an approver.
        await jobScope.ServiceProvider.GetRequiredService<IGenerateDocumentsJob>().RunAsync(request, generation.Id, JobCancellationToken.Null);
        var generated = await jobScope.ServiceProvider.GetRequiredService<AppDbContext>().Documents.Where(d => d.SubscriptionId == org.Id).Include(d => d.FlowActions).ToListAsync();
        Assert.IsType<Approver>(Assert.Single(Assert.Single(generated).FlowActions));
    }
}
