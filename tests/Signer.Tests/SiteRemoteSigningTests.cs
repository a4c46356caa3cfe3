/*
 * Signs with Ana's own certificate in two ways: certificate signature batches through the batches
 * controller and the batch job, and remote signing through a CSC provider reached over HTTP
 * through the CSC controller. The abstract base makes a pending document with a stored file and
 * runs each request or job in a scope of its own, so every step sees only what earlier steps
 * saved. The start step stops at the PKI SDK licence, so a prepared hash is either checked as a
 * stored error or written directly before completion is asked for. The CSC tests run a local
 * server with two credentials tied to user ids and point the provider vault at it.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Hangfire;
using Melsano.Pki;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Csc;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.Signature;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Controllers;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Jobs;
using Melsano.Signer.Site.Services.Csc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using StandIns;
using Xunit;
using BlobStorage = Melsano.Signer.Site.Services.BlobStorage;

namespace Signer.Tests;

/// <summary>
/// Documents Ana signs with her own certificate: certificate signature batches through the batches controller
/// and their job, and remote signing through a CSC provider (stubs/CscServer) through the CSC controller.
/// </summary>
public abstract class RemoteSigningTests : SignerHostTests
{
    /// <summary>
    /// One certificate shared by all tests, so Ana's credential on the CSC server and the batches
    /// use the same key.
    /// </summary>
    protected static readonly X509Certificate2 anaCertificate = certificate("Ana");

    protected static X509Certificate2 certificate(string name)
    {
        // A self-signed RSA 2048 certificate with a SHA-256 PKCS#1 signature, valid from a day ago
        // to a year ahead, so it is in force while the tests run.
        var key = RSA.Create(2048);
        return new CertificateRequest($"CN={name}", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
    }

    /// <summary>A document in progress (its file stored) with an action of Ana's of the given kind, pending.</summary>
    protected async Task<(Document doc, FlowAction action)> documentAsync(FlowAction action = null)
    {
        // Without an action a Signer for Ana is used; any kind passed in gets a new id, step 1 and
        // pending status below.
        action ??= new Melsano.Signer.Site.Entities.Signer { UserId = ana.Id };
        action.Id = Guid.NewGuid();
        action.Step = 1;
        action.Status = ActionStatus.Pending;
        var doc = new Document
        {
            Id = Guid.NewGuid(), Name = "contract", Key = Guid.NewGuid().ToString("N")[..10], Filename = "contract.pdf", FileSize = 1, MimeType = "application/pdf",
            ChecksumMd5 = "0", FileStorageId = Guid.NewGuid().ToString(), Status = DocumentStatus.InProgress, SignedDocument = new SignedDocument { Id = Guid.NewGuid() },
            CreatedById = ana.Id, SubscriptionId = org.Id,
        };
        // The action is added to the document so both are saved together.
        doc.FlowActions.Add(action);
        await addAsync(doc);
        using var scope = host.Services.CreateScope();
        // The PDF is stored under the document's FileStorageId in the documents folder, where
        // signing reads it.
        await scope.ServiceProvider.GetRequiredService<BlobStorage>().PutAsync(BlobStorageFolders.Documents, doc.FileStorageId, pdf());
        return (doc, action);
    }

    protected async Task runAsync(Func<IBatchSignatureJob, Task> run)
    {
        using var scope = host.Services.CreateScope();
        // The batch job is resolved in a scope of its own, like a job run outside a request.
        await run(scope.ServiceProvider.GetRequiredService<IBatchSignatureJob>());
    }

    /// <summary>The controller in a request of its own (each sees what the jobs stored before it).</summary>
    protected async Task<TResult> requestAsync<TController, TResult>(Func<TController, Task<TResult>> action) where TController : Microsoft.AspNetCore.Mvc.ControllerBase
    {
        using var scope = host.Services.CreateScope();
        return await action(controller<TController>(scope));
    }
}

/// <summary>
/// Certificate batches are built either from chosen documents or from a document list, then run
/// through the batch job.
/// </summary>
public class SiteCertificateBatchTests : RemoteSigningTests
{
    [Fact]
    public async Task ACertificateSignatureBatchPreparesItsDocumentsUpToThePkiSdkLicenceThenTakesTheirSignatures()
    {
        var (doc, action) = await documentAsync();
        // The batch names one document and its action and carries Ana's certificate as raw DER
        // bytes.
        var batch = await requestAsync<BatchesController, DocumentBatchModel>(c => c.CreateSignatureBatch(new CreateSignatureBatchRequest
        {
            Documents = [new() { DocumentId = doc.Id, FlowActionId = action.Id }], Certificate = anaCertificate.RawData,
        }));
        // A new batch is Created and counts its one document.
        Assert.Equal((DocumentBatchStatus.Created, 1), (batch.Status, batch.TotalDocumentsCount));
        Assert.Equal([doc.Id], (await requestAsync<BatchesController, SignatureBatchArgumentsModel>(c => c.GetSignatureBatchArgumentsAsync(batch.Id))).Documents.ConvertAll(d => d.DocumentId));

        // The job the creation queued prepares each document's hash: the start stops at the licence (the certificate's
        // decoding refused), kept per document.
        await runAsync(j => j.InitializeBatchAsync(batch.Id, JobCancellationToken.Null));
        // The prepared hash result is stored per document, and here it is a failure.
        var prepared = Assert.Single((await requestAsync<BatchesController, BatchStepResult<StartSignatureResponse>>(c => c.GetToSignHashesAsync(batch.Id))).Results);
        Assert.Equal((doc.Id, false), (prepared.DocumentId, prepared.Success));
        // The error text starts with BadCertificate, the code for the refused decoding.
        Assert.StartsWith(nameof(ErrorCodes.BadCertificate), prepared.Error);

        // The signatures sent back are kept for the completion job, queued with the batch Initialized.
        var completing = await requestAsync<BatchesController, DocumentBatchModel>(c => c.CompleteBatchAsync(batch.Id, new CompleteBatchSignaturesRequest
        {
            Signatures = [new() { DocumentId = doc.Id, Signature = [1, 2, 3], Token = "not-a-started-signature" }], SendNotifications = true,
        }));
        Assert.Equal(DocumentBatchStatus.Initialized, completing.Status);
        await runAsync(j => j.CompleteBatchAsync(batch.Id, JobCancellationToken.Null));
        // The one document's completion failed.
        Assert.False(Assert.Single((await requestAsync<BatchesController, BatchStepResult<CompleteSignatureResponse>>(c => c.GetCompletedDocumentsAsync(batch.Id))).Results).Success);
        // The batch still ends up Completed even though its only document failed.
        Assert.Equal(DocumentBatchStatus.Completed, (await requestAsync<BatchesController, DocumentBatchModel>(c => c.GetBatchProgressAsync(batch.Id))).Status);
        using var scope = host.Services.CreateScope();
        // The failed completion left Ana's action pending.
        Assert.Equal(ActionStatus.Pending, await scope.ServiceProvider.GetRequiredService<AppDbContext>().FlowActions.Where(f => f.Id == action.Id).Select(f => f.Status).SingleAsync());
    }

    [Fact]
    public async Task ABatchOverAListTakesTheDocumentsTheUserSignsNow()
    {
        var (signing, signer) = await documentAsync();
        var (approving, approver) = await documentAsync(new Approver { UserId = ana.Id });
        var (later, laterSigner) = await documentAsync();
        // Ana is pending on the signing and approving documents but not on the later one, whose
        // row is not pending.
        await addAsync(new DocumentUser { Id = Guid.NewGuid(), DocumentId = signing.Id, UserId = ana.Id, SignerId = signer.Id, IsPending = true, UserHasFlowAction = true });
        await addAsync(new DocumentUser { Id = Guid.NewGuid(), DocumentId = approving.Id, UserId = ana.Id, ApproverId = approver.Id, IsPending = true, UserHasFlowAction = true });
        await addAsync(new DocumentUser { Id = Guid.NewGuid(), DocumentId = later.Id, UserId = ana.Id, SignerId = laterSigner.Id, IsPending = false, UserHasFlowAction = true });

        // The list with default parameters returns only the document Ana signs now. The approver's
        // document and the one not yet pending are left out.
        var listed = Assert.Single(await requestAsync<BatchesController, List<BatchDocumentList>>(c => c.GetDocumentListFromParams(new DocumentListParameters())));
        // A batch built from the same list parameters takes the same documents.
        var batch = await requestAsync<BatchesController, DocumentBatchModel>(c => c.CreateSignatureBatch(new CreateSignatureBatchRequest
        {
            DocumentListParams = new DocumentListParameters(), Certificate = anaCertificate.RawData,
        }));

        Assert.Equal((signing.Id, signer.Id), (listed.DocumentId, listed.FlowActionId));
        // The batch holds only the signing document.
        Assert.Equal([signing.Id], (await requestAsync<BatchesController, SignatureBatchArgumentsModel>(c => c.GetSignatureBatchArgumentsAsync(batch.Id))).Documents.ConvertAll(d => d.DocumentId));
    }
}

/// <summary>
/// CSC remote signing against a local provider server that the test disposes when it ends.
/// </summary>
public class SiteCscTests : RemoteSigningTests, IDisposable
{
    /// <summary>
    /// The callback address the server redirects to after authorization, and the one the site is
    /// registered with.
    /// </summary>
    private const string Callback = "https://signer.example.com/api/csc/callback";

    /// <summary>
    /// The server knows the client id signer with its secret, and one credential each for two user
    /// ids: ana-key with Ana's certificate and bia-key with a certificate of its own.
    /// </summary>
    private readonly CscServer csc = new("signer", "secret", Callback,
        new CscServer.Credential("52998224725", "ana-key", anaCertificate), new CscServer.Credential("11144477735", "bia-key", certificate("Bia")));

    /// <summary>
    /// The provider named vault points at the local server with the same client id and secret.
    /// </summary>
    protected override string[] Settings => ["--Csc:Enabled=true", $"--Csc:Services:vault:Endpoint={csc.Url}", "--Csc:Services:vault:ClientId=signer", "--Csc:Services:vault:ClientSecret=secret"];

    public void Dispose() => csc.Dispose();

    [Fact]
    public async Task AProviderSignsABatchsPreparedHashesWithTheCredentialTheUserAuthorized()
    {
        var (doc, action) = await documentAsync();
        var credentials = await requestAsync<CscController, CscUserCredentialsResponse>(c => c.GetCscUserCredentials("vault", "52998224725"));
        // Asking for a user id returns only that user's credential.
        Assert.Equal(["ana-key"], credentials.CredentialIds);

        // At the provider's page Ana authorizes; its callback hands the code and the state the site gave to the opener.
        csc.SignedInUser = "52998224725";
        // Redirects are not followed, so the Location header with the code and state can be read.
        using var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        var redirect = (await browser.GetAsync(credentials.AuthorizationUrl)).Headers.Location!;
        var query = System.Web.HttpUtility.ParseQueryString(redirect.Query);
        Assert.StartsWith(Callback, redirect.ToString());
        using (var scope = host.Services.CreateScope())
        {
            var callback = controller<CscController>(scope);
            // The callback puts the code and the state into cookies, where the opener reads them.
            callback.CscCallback(query["code"], query["state"]);
            var cookies = callback.Response.Headers.SetCookie.ToString();
            Assert.Contains($"csc_code={query["code"]}", cookies);
            Assert.Contains("csc_custom_state=52998224725", cookies);
        }

        var batch = await requestAsync<CscController, DocumentBatchModel>(c => c.CreateCscSignatureBatch("vault", new CscSignatureBatchCreationRequest
        {
            Documents = [new() { DocumentId = doc.Id, FlowActionId = action.Id }], CredentialId = "ana-key",
        }));
        var arguments = await requestAsync<BatchesController, SignatureBatchArgumentsModel>(c => c.GetSignatureBatchArgumentsAsync(batch.Id));
        // The batch arguments record the provider and the credential chosen.
        Assert.Equal(("vault", "ana-key"), (arguments.Csc.Provider, arguments.Csc.CredentialId));

        // The start step stops at the licence: its prepared hash is stored here as it stores one.
        var hash = SHA256.HashData("signed attributes"u8);
        await prepareAsync(batch.Id, doc.Id, hash);
        // Completion spends the authorization code to have the provider sign the stored hash.
        var completed = await requestAsync<CscController, DocumentBatchModel>(c => c.CompleteCscSignatureBatch(batch.Id, "vault", new CscSignatureBatchCompletionRequest { Code = query["code"] }));

        Assert.Equal(DocumentBatchStatus.Initialized, completed.Status);
        using (var scope = host.Services.CreateScope())
        {
            var batches = scope.ServiceProvider.GetRequiredService<DocumentBatchService>();
            var stored = await batches.GetBatchArgumentsAsync(await scope.ServiceProvider.GetRequiredService<AppDbContext>().SignatureBatches.SingleAsync(b => b.Id == batch.Id));
            // The stored certificate is Ana's, which the provider returned for ana-key.
            Assert.Equal(anaCertificate.RawData, stored.Certificate);
            var signature = Assert.Single(stored.Signatures);
            // The signature carries the document and the token written by prepareAsync.
            Assert.Equal((doc.Id, "token"), (signature.DocumentId, signature.Token));
            // The signature has to verify over the hash with Ana's public key, so the provider
            // signed with ana-key.
            Assert.True(anaCertificate.GetRSAPublicKey()!.VerifyHash(hash, signature.Signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
        }
        // The code was spent: the provider's refusal comes back as its error.
        var spent = await Assert.ThrowsAsync<CscClientException>(() => requestAsync<CscController, DocumentBatchModel>(c =>
            c.CompleteCscSignatureBatch(batch.Id, "vault", new CscSignatureBatchCompletionRequest { Code = query["code"] })));
        // A second use of the same code comes back as the provider's OtpIsInvalidOrExpired error.
        Assert.Equal(CscErrorCodes.OtpIsInvalidOrExpired, spent.ErrorCode);
    }

    [Fact]
    public async Task ADocumentSignatureWithACredentialsCertificateStartsUpToThePkiSdkLicence()
    {
        var (doc, action) = await documentAsync();

        var start = await Assert.ThrowsAnyAsync<Exception>(() => requestAsync<CscController, StartSignatureResponse>(c =>
            c.StartSignature("vault", doc.Id, new CscStartSignatureRequest { CredentialId = "ana-key", FlowActionId = action.Id })));
        // Starting the signature wraps the LicenseException as the inner exception.
        Assert.IsType<LicenseException>(start.InnerException);
        // Reading the credential's certificates throws the LicenseException directly, without a
        // wrapper.
        await Assert.ThrowsAsync<LicenseException>(() => requestAsync<CscController, CscUserCertificatesResponse>(c =>
            c.GetCscUserCertificates("vault", "52998224725", new CscUserCertificatesRequest { CredentialIds = ["ana-key"] })));
        // A user id the server does not know comes back as UserIdDoesNotExist.
        var unknown = await Assert.ThrowsAsync<CscClientException>(() => requestAsync<CscController, CscUserCredentialsResponse>(c => c.GetCscUserCredentials("vault", "00000000000")));
        Assert.Equal(CscErrorCodes.UserIdDoesNotExist, unknown.ErrorCode);
    }

    private async Task prepareAsync(Guid batchId, Guid documentId, byte[] hash)
    {
        using var scope = host.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
        var batch = await db.SignatureBatches.SingleAsync(b => b.Id == batchId);
        var prepared = new BatchStepResult<StartSignatureResponse>();
        prepared.Add(new ItemResultModel<StartSignatureResponse> { DocumentId = documentId, Success = true, Result = new() { Success = true, ToSignHash = hash, Token = "token" } });
        batch.ToSignHashesStorageId = Guid.NewGuid().ToString();
        await scope.ServiceProvider.GetRequiredService<BlobStorage>().PutAsync(BlobStorageFolders.ToSignHashes, batch.ToSignHashesStorageId, batch.Serialize(prepared));
        // The batch is saved as NotCompleted with its hashes stored, and completion is asked for
        // from that state.
        batch.Status = DocumentBatchStatus.NotCompleted;
        await db.SaveChangesAsync();
    }
}
