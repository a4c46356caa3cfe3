/*
 * Tests the document flow through the site's real services in a host, with ana, org, addAsync,
 * controller and pdf coming from SignerHostTests. FlowActionRulesTests works on unsaved in-memory
 * documents against FlowActionService alone, so statuses change on the passed entities. FlowTests
 * stores documents with documentAsync and sets the acting user with actAsAna. It then calls
 * DocumentService, DocumentBatchService or a controller, and checks through a second scope that
 * reloads from the database, so only saved changes count. Steps are numbered from 1, and an action
 * moves from Waiting to Pending and then to Completed or Refused.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Engine;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using ErrorCodes = Melsano.Signer.Api.ErrorCodes;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Melsano.Pki;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Signature;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Spa.Engine.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using BlobStorage = Melsano.Signer.Site.Services.BlobStorage;

namespace Signer.Tests;

/// <summary>
/// The rules a document's flow moves by (FlowActionService, as the site's Startup registers it): who may act
/// on an action, which actions a step opens, when a rule's action is complete.
/// </summary>
public class FlowActionRulesTests : SignerHostTests
{
    /// <summary>
    /// Builds an unsaved document holding the given actions, each with a new id; callers set steps,
    /// statuses and users.
    /// </summary>
    private static Document document(params FlowAction[] actions)
    {
        var doc = new Document { Id = Guid.NewGuid(), Name = "contract", SignedDocument = new SignedDocument(), DocumentUsers = [] };
        foreach (var fa in actions)
        {
            fa.Id = Guid.NewGuid();
            doc.FlowActions.Add(fa);
        }
        return doc;
    }

    [Fact]
    public void AStepOpensOnlyItsUnfinishedActionsAndNamesWhoMustNowAct()
    {
        using var scope = host.Services.CreateScope();
        var flow = scope.ServiceProvider.GetRequiredService<FlowActionService>();
        var bia = new User { Id = Guid.NewGuid(), Name = "Bia", EmailAddress = "bia@example.com" };
        // Step 2 has one completed and one waiting action, and step 3 waits behind it; only the
        // waiting step-2 action is expected to open.
        var done = new Approver { Step = 2, Status = ActionStatus.Completed, User = ana, UserId = ana.Id };
        var waiting = new Approver { Step = 2, Status = ActionStatus.Waiting, User = bia, UserId = bia.Id };
        var later = new Approver { Step = 3, Status = ActionStatus.Waiting, User = bia, UserId = bia.Id };
        var doc = document(done, waiting, later);

        // The returned list holds the notifications to send, one per action moved to Pending, so
        // the completed action is neither reopened nor notified.
        var toNotify = flow.SetStepPending(doc, 2);

        Assert.Equal(ActionStatus.Completed, done.Status);
        Assert.Equal(ActionStatus.Pending, waiting.Status);
        Assert.Equal(ActionStatus.Waiting, later.Status);
        Assert.Equal(waiting.Id, Assert.Single(toNotify).FlowActionId);
        // With disableNotifications true the returned list is empty even though the step has a
        // waiting action.
        Assert.Empty(flow.SetStepPending(document(new Approver { Step = 1, Status = ActionStatus.Waiting, User = bia, UserId = bia.Id }), 1, disableNotifications: true));
    }

    [Fact]
    public void OnlyTheParticipantOfAPendingActionMayAct()
    {
        using var scope = host.Services.CreateScope();
        var flow = scope.ServiceProvider.GetRequiredService<FlowActionService>();
        // Fully qualified because inside namespace Signer.Tests the bare name Signer resolves to
        // the namespace.
        var signer = new Melsano.Signer.Site.Entities.Signer { Status = ActionStatus.Pending, User = ana, UserId = ana.Id };

        // Passes without throwing for the action's own user while the action is Pending.
        flow.ValidateIsPendingForUser(signer, ana);
        // A stranger gets UserNotAllowedToSignThisDocument; the right user gets
        // FlowActionIsNotPending while the action is still Waiting.
        var other = Assert.ThrowsAny<ApiException<ErrorCodes>>(() => flow.ValidateIsPendingForUser(signer, new User { Id = Guid.NewGuid() }));
        signer.Status = ActionStatus.Waiting;
        var notYet = Assert.ThrowsAny<ApiException<ErrorCodes>>(() => flow.ValidateIsPendingForUser(signer, ana));

        Assert.Equal(ErrorCodes.UserNotAllowedToSignThisDocument, other.ErrorCode);
        Assert.Equal(ErrorCodes.FlowActionIsNotPending, notYet.ErrorCode);
    }

    [Fact]
    public async Task AnApproverRuleCompletesOnceItHoldsTheApprovalsItRequires()
    {
        using var scope = host.Services.CreateScope();
        var flow = scope.ServiceProvider.GetRequiredService<FlowActionService>();
        var bia = new User { Id = Guid.NewGuid(), Name = "Bia" };
        var caio = new User { Id = Guid.NewGuid(), Name = "Caio" };
        // Three users may approve and two are required: after Ana the rule stays Pending, after
        // Caio it completes, and Bia's entry stays unapproved.
        var rule = new ApproverRule
        {
            Step = 1, Status = ActionStatus.Pending, NumberRequiredApprovers = 2,
            ApproverRuleUsers = [new() { User = ana, UserId = ana.Id }, new() { User = bia, UserId = bia.Id }, new() { User = caio, UserId = caio.Id }],
        };
        var doc = document(rule);

        await flow.CompleteAsync(doc, rule, ana, disableNotifications: true);
        Assert.Equal(ActionStatus.Pending, rule.Status);
        await flow.CompleteAsync(doc, rule, caio, disableNotifications: true);

        Assert.Equal(ActionStatus.Completed, rule.Status);
        Assert.False(rule.ApproverRuleUsers.Single(u => u.UserId == bia.Id).IsApproved);
    }
}

/// <summary>
/// A document's flow through the site's DocumentService as its Startup registers it: creation with a flow,
/// approval step by step to conclusion, refusal, and a participant's certificate signature up to the PKI SDK
/// licence.
/// </summary>
public class FlowTests : SignerHostTests
{
    /// <summary>
    /// Turns ElectronicSignature on for this host as a command-line style setting.
    /// </summary>
    protected override string[] Settings => ["--ElectronicSignature:Enabled=true"];

    /// <summary>Ana acts (as the engine's authentication does for a request) with her role in the organization.</summary>
    private ClaimsPrincipal actAsAna(IServiceScope scope, params RootRoles[] rootRoles)
    {
        // An authenticated identity of type "test" carrying Ana's agent id, her Administrator role
        // in org and any root roles given.
        var user = new ClaimsPrincipal(new ClaimsIdentity("test"));
        user.SetAgentId(ana.Id);
        user.SetRole(org.Id, Roles.Administrator);
        foreach (var role in rootRoles) user.SetRootRole(role);
        var specifier = new SubscriptionSpecifier(org.Id);
        // The context is built by hand and placed on IHttpContextAccessor, so services resolved
        // from this scope see Ana as the caller, with org as the request subscription.
        var context = new DefaultHttpContext { RequestServices = scope.ServiceProvider, User = user };
        context.SetRequestSubscription(specifier);
        // Found through this scope's AppDbContext, so the agent is tracked by the same context the
        // scope's services use.
        var agent = scope.ServiceProvider.GetRequiredService<AppDbContext>().Find<Agent>(ana.Id)!;
        // BusinessService is initialised for Ana and org before the context is published; Wait
        // blocks because this helper is synchronous.
        scope.ServiceProvider.GetRequiredService<BusinessService>().InitializeAsync(agent, specifier).Wait();
        context.SetAgent(agent);
        scope.ServiceProvider.GetRequiredService<IHttpContextAccessor>().HttpContext = context;
        return user;
    }

    /// <summary>A document of Ana's organization whose flow has one participant per step, the first step pending.</summary>
    private async Task<(Guid id, User[] participants)> documentAsync(params Func<User, FlowAction>[] steps)
    {
        // Participant i gets the name "P{i+1}" and a matching address; a step builder may ignore
        // it and point its action at Ana instead.
        var participants = steps.Select((_, i) => new User { Id = Guid.NewGuid(), Name = $"P{i + 1}", EmailAddress = $"p{i + 1}@example.com" }).ToArray();
        // Minimal values so the document can be stored; Key is the first ten hex digits of a new
        // Guid, and the blob under FileStorageId is only uploaded by tests that need the content.
        var doc = new Document
        {
            Id = Guid.NewGuid(), Name = "contract", Key = Guid.NewGuid().ToString("N")[..10], Filename = "contract.pdf", FileSize = 1,
            MimeType = "application/pdf", ChecksumMd5 = "0", FileStorageId = Guid.NewGuid().ToString(), Status = DocumentStatus.InProgress,
            SignedDocument = new SignedDocument { Id = Guid.NewGuid() }, CreatedById = ana.Id, SubscriptionId = org.Id,
            SignatureType = SignatureTypes.Simple, CreationDate = DateTimeOffset.Now, UpdateDate = DateTimeOffset.Now,
        };
        for (int i = 0; i < steps.Length; i++)
        {
            var fa = steps[i](participants[i]);
            fa.Id = Guid.NewGuid();
            fa.Step = i + 1;
            // Only step 1 starts Pending, as in a flow just begun; every later step waits.
            fa.Status = i == 0 ? ActionStatus.Pending : ActionStatus.Waiting;
            doc.FlowActions.Add(fa);
        }
        await addAsync(doc);
        return (doc.Id, participants);
    }

    /// <summary>
    /// Loads through DocumentRepository, so the document comes with its FlowActions, which the
    /// tests read right after loading.
    /// </summary>
    private static Task<Document> loadAsync(IServiceScope scope, Guid id)
        => scope.ServiceProvider.GetRequiredService<DocumentRepository>().SelectByIdAsync(id);

    [Fact]
    public async Task CreatingADocumentWithAFlowOpensItsFirstStepOnly()
    {
        using var scope = host.Services.CreateScope();
        // Ana gets the DocumentCreator root role for the creation.
        var claims = actAsAna(scope, RootRoles.DocumentCreator);
        // IOptions values live for the whole container, so this switch stays on for the rest of
        // the host's life.
        scope.ServiceProvider.GetRequiredService<Microsoft.Extensions.Options.IOptions<Melsano.Signer.Site.Configuration.SignatureTypesConfig>>().Value.Enabled = true;
        var uploadId = Guid.NewGuid().ToString();
        // The file is first put in the Uploads folder; CreateAsync picks it up by this id.
        await scope.ServiceProvider.GetRequiredService<BlobStorage>().PutAsync(BlobStorageFolders.Uploads, uploadId, pdf());
        var bia = await addAsync(new User { Id = Guid.NewGuid(), Name = "Bia", EmailAddress = "bia@example.com" });
        var caio = await addAsync(new User { Id = Guid.NewGuid(), Name = "Caio", EmailAddress = "caio@example.com" });
        FlowActionCreateModel approver(int step, User user) => new()
        {
            Type = FlowActionType.Approver, Step = step, User = new ParticipantUserModel { Id = user.Id, Name = user.Name, Email = user.EmailAddress },
        };

        var response = await scope.ServiceProvider.GetRequiredService<DocumentService>().CreateAsync(new CreateDocumentRequest
        {
            OrganizationId = org.Id,
            Files = [new FileUploadModel { Id = uploadId, Name = "contract.pdf", DisplayName = "Contract", ContentType = "application/pdf" }],
            FlowActions = [approver(1, bia), approver(2, caio)],
            Observers = [], DisablePendingActionNotifications = true,
        }, claims);

        // One file gives one result; the stored name is the DisplayName, not the file name.
        var doc = await loadAsync(scope, Assert.Single(response.Results).DocumentId);
        Assert.Equal("Contract", doc.Name);
        Assert.Equal(ActionStatus.Pending, doc.FlowActions.Single(fa => fa.Step == 1).Status);
        // Step 2 only has to be not Pending, without fixing which status it holds.
        Assert.NotEqual(ActionStatus.Pending, doc.FlowActions.Single(fa => fa.Step == 2).Status);
    }

    [Fact]
    public async Task ADocumentJustCreatedIsInItsCreatorsListRecentAndPendingButNotPendingForHer()
    {
        var bia = await addAsync(new User { Id = Guid.NewGuid(), Name = "Bia", EmailAddress = "bia@example.com" });
        using var scope = host.Services.CreateScope();
        var documents = controller<Melsano.Signer.Site.Controllers.DocumentsController>(scope);
        // The controller acts as the base class's user; the root role is added to its User so
        // Create is allowed.
        documents.User.SetRootRole(RootRoles.DocumentCreator);
        scope.ServiceProvider.GetRequiredService<Microsoft.Extensions.Options.IOptions<Melsano.Signer.Site.Configuration.SignatureTypesConfig>>().Value.Enabled = true;
        await scope.ServiceProvider.GetRequiredService<BlobStorage>().PutAsync(BlobStorageFolders.Uploads, "upload-list", pdf());
        var id = Assert.Single(await documents.Create(new CreateDocumentRequest
        {
            OrganizationId = org.Id,
            Files = [new FileUploadModel { Id = "upload-list", Name = "contract.pdf", DisplayName = "Contract", ContentType = "application/pdf" }],
            FlowActions = [new() { Type = FlowActionType.Approver, Step = 1, User = new ParticipantUserModel { Id = bia.Id, Name = bia.Name, Email = bia.EmailAddress } }],
            Observers = [], DisablePendingActionNotifications = true,
        })).DocumentId;

        // The new document is in the organization list and in the recent lists but not among
        // concluded ones.
        Assert.Equal(id, Assert.Single((await documents.List(new DocumentListParameters { OrganizationId = org.Id })).Items).Id);
        Assert.Empty((await documents.List(new DocumentListParameters { IsConcluded = true })).Items);
        Assert.Equal(id, Assert.Single((await documents.GetUserRecentDocuments(new Melsano.Spa.Api.PaginatedSearchParams())).Items).Id);
        Assert.Equal(id, Assert.Single((await documents.GetUserRecentPendingDocuments(new DocumentRecentPendingParameters())).Documents).Id);
        var counts = await documents.CountRecentPendingDocuments();
        // One pending document, none awaiting Ana herself, since only Bia has an action.
        Assert.Equal((1, 0), (counts.TotalPending, counts.TotalPendingForMe));
    }

    [Fact]
    public async Task ApprovingEachStepOpensTheNextThenConcludesTheDocument()
    {
        var (id, users) = await documentAsync(u => new Approver { UserId = u.Id, User = u }, u => new Approver { UserId = u.Id, User = u });
        using var scope = host.Services.CreateScope();
        actAsAna(scope);
        var documents = scope.ServiceProvider.GetRequiredService<DocumentService>();

        var doc = await loadAsync(scope, id);
        // ApproveAsync changes the loaded entity in place, so statuses can be checked without
        // reloading.
        await documents.ApproveAsync(doc, doc.FlowActions.Single(fa => fa.Step == 1), users[0]);
        Assert.Equal(ActionStatus.Completed, doc.FlowActions.Single(fa => fa.Step == 1).Status);
        Assert.Equal(ActionStatus.Pending, doc.FlowActions.Single(fa => fa.Step == 2).Status);
        Assert.False(doc.IsConcluded);

        // Approving the last step concludes the document; a fresh scope confirms the change was
        // saved.
        await documents.ApproveAsync(doc, doc.FlowActions.Single(fa => fa.Step == 2), users[1]);
        using var reader = host.Services.CreateScope();
        Assert.Equal(DocumentStatus.Concluded, (await loadAsync(reader, id)).Status);
    }

    [Fact]
    public async Task RefusalRefusesTheDocumentOnceAndStopsItsFlow()
    {
        var (id, users) = await documentAsync(u => new Approver { UserId = u.Id, User = u }, u => new Approver { UserId = u.Id, User = u });
        using var scope = host.Services.CreateScope();
        actAsAna(scope);
        var documents = scope.ServiceProvider.GetRequiredService<DocumentService>();

        var doc = await loadAsync(scope, id);
        var first = doc.FlowActions.Single(fa => fa.Step == 1);
        // Refusing step 1 refuses the whole document and leaves step 2 unopened.
        await documents.RefuseDocumentAsync(null, first, doc, users[0], "wrong amount", true);

        using var reader = host.Services.CreateScope();
        var refused = await loadAsync(reader, id);
        Assert.Equal(DocumentStatus.Refused, refused.Status);
        Assert.Equal(ActionStatus.Refused, refused.FlowActions.Single(fa => fa.Step == 1).Status);
        Assert.NotEqual(ActionStatus.Pending, refused.FlowActions.Single(fa => fa.Step == 2).Status);
        // Refusing again with the same entities gives DocumentAlreadyRefused instead of a second
        // refusal.
        var again = await Assert.ThrowsAnyAsync<ApiException<ErrorCodes>>(() => documents.RefuseDocumentAsync(null, first, doc, users[0], "again", true));
        Assert.Equal(ErrorCodes.DocumentAlreadyRefused, again.ErrorCode);
    }

    [Fact]
    public async Task ACertificateSignatureStartStopsAtThePkiSdkLicence()
    {
        var (id, users) = await documentAsync(u => new Melsano.Signer.Site.Entities.Signer { UserId = u.Id, User = u });
        using var scope = host.Services.CreateScope();
        actAsAna(scope);
        var doc = await loadAsync(scope, id);
        // Signature start reads the file, so the content is put under the document's
        // FileStorageId.
        await scope.ServiceProvider.GetRequiredService<BlobStorage>().PutAsync(BlobStorageFolders.Documents, doc.FileStorageId, pdf());
        // A throwaway self-signed RSA certificate valid from yesterday to tomorrow; only its DER
        // bytes (RawData) go into the request.
        using var key = RSA.Create(2048);
        var certificate = new CertificateRequest("CN=P1", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
        var request = new StartSignatureRequest { Certificate = certificate.RawData, FlowActionId = doc.FlowActions[0].Id };
        var documents = scope.ServiceProvider.GetRequiredService<DocumentService>();

        // The licence failure arrives wrapped: BadCertificate outside, LicenseException as the
        // inner exception.
        var refused = await Assert.ThrowsAnyAsync<ApiException<ErrorCodes>>(() => documents.StartDocumentSignatureAsync(doc, request, users[0]));
        Assert.Equal(ErrorCodes.BadCertificate, refused.ErrorCode);
        Assert.IsType<LicenseException>(refused.InnerException);
    }

    [Fact]
    public async Task ARestorationBatchKeepsItsDocumentsAndOptionsForItsJob()
    {
        var (first, _) = await documentAsync(u => new Approver { UserId = u.Id, User = u });
        var (second, _) = await documentAsync(u => new Approver { UserId = u.Id, User = u });
        using var scope = host.Services.CreateScope();
        actAsAna(scope);
        var batches = scope.ServiceProvider.GetRequiredService<DocumentBatchService>();

        // first appears twice, yet the count is 2 and the stored ids are [first, second]:
        // duplicates are dropped and first-seen order kept.
        var batch = await batches.CreateRestorationBatchAsync([first, second, first], DocumentRestorationTypes.CanceledOrExpired, true);

        using var reader = host.Services.CreateScope();
        var stored = await reader.ServiceProvider.GetRequiredService<AppDbContext>().RestorationBatches.FindAsync(batch.Id);
        // The batch belongs to the acting agent and is created in Processing.
        Assert.Equal((ana.Id, 2, DocumentBatchStatus.Processing), (stored!.AgentId, stored.TotalDocumentsCount, stored.Status));
        var arguments = await reader.ServiceProvider.GetRequiredService<DocumentBatchService>().GetRestorationBatchArgumentsAsync(stored);
        Assert.Equal([first, second], arguments.GetDocumentIds());
        Assert.True(arguments.RemoveExpirationDate);
        Assert.Equal(DocumentRestorationTypes.CanceledOrExpired, arguments.Type);
        // No job has run yet, so the batch has no results.
        Assert.Empty((await reader.ServiceProvider.GetRequiredService<DocumentBatchService>().GetRestorationBatchResultsAsync(stored)).Results);
    }

    [Fact]
    public async Task CancellingABatchCancelsOneNotStartedAndAsksTheJobToStopARunningOne()
    {
        var (restored, _) = await documentAsync(u => new Approver { UserId = u.Id, User = u });
        // This action requires an e-mail token, so its batch needs no phone.
        var (signed, _) = await documentAsync(_ => new Melsano.Signer.Site.Entities.Signer { UserId = ana.Id, RequiredAuthenticationToSignElectronically = [AuthenticationTypes.EmailToken] });
        using var scope = host.Services.CreateScope();
        actAsAna(scope);
        var batches = scope.ServiceProvider.GetRequiredService<DocumentBatchService>();
        var restoration = await batches.CreateRestorationBatchAsync([restored], DocumentRestorationTypes.CanceledOrExpired, false);
        var signature = await batches.CreateElectronicSignatureBatchAsync(new CreateElectronicSignatureBatchRequest
        {
            Documents = [new() { DocumentId = signed, FlowActionId = (await loadAsync(scope, signed)).FlowActions[0].Id }],
        }, false);

        // Given both batches and two ids, only the signature batch holding signed is reported; the
        // unknown id matches nothing.
        var ongoing = await batches.GetSignatureBatchesDocumentsAsync([restoration, signature], [signed, Guid.NewGuid()]);
        // Cancelling depends on the batch's state: the restoration batch, already Processing, only
        // gets CancelRequested for its job to act on, while the not-started signature batch is
        // Canceled at once.
        await batches.CancelBatchAsync(restoration);
        await batches.CancelBatchAsync(signature);

        Assert.Equal((signature.Id, signed), (Assert.Single(ongoing).BatchId, Assert.Single(ongoing[0].DocumentIds)));
        using var reader = host.Services.CreateScope();
        var db = reader.ServiceProvider.GetRequiredService<AppDbContext>();
        Assert.Equal(DocumentBatchStatus.CancelRequested, (await db.RestorationBatches.FindAsync(restoration.Id))!.Status);
        Assert.Equal(DocumentBatchStatus.Canceled, (await db.ElectronicSignatureBatches.FindAsync(signature.Id))!.Status);
    }

    [Fact]
    public async Task ABatchElectronicSignatureTakesOnlyTheActionsPhoneAndSealsUpToThePkiSdkLicence()
    {
        // The phone is stored with spaces and a dash; the authenticated number is expected to
        // match it with formatting ignored.
        var (id, users) = await documentAsync(u => new Melsano.Signer.Site.Entities.Signer
        {
            UserId = u.Id, User = u, Phone = "+55 11 99999-0000", RequiredAuthenticationToSignElectronically = [AuthenticationTypes.SmsToken],
        });
        using var scope = host.Services.CreateScope();
        actAsAna(scope);
        var doc = await loadAsync(scope, id);
        // Changed only on the loaded entity, not saved, so this call sees an electronic-signature
        // document.
        doc.SignatureType = SignatureTypes.ElectronicSignature;
        await scope.ServiceProvider.GetRequiredService<BlobStorage>().PutAsync(BlobStorageFolders.Documents, doc.FileStorageId, pdf());
        var documents = scope.ServiceProvider.GetRequiredService<DocumentService>();
        // Only the phone evidence varies between calls; the other arguments stay fixed.
        Task sign(string phone) => documents.BatchElectronicSignatureAsync(doc, users[0], doc.FlowActions[0], null,
            new SignatureEvidencesModel { AuthenticatedPhoneNumber = phone }, true, true, false, true);

        // A different number fails the phone check before any sealing.
        var otherPhone = await Assert.ThrowsAnyAsync<ApiException<ErrorCodes>>(() => sign("+5511988880000"));
        Assert.Equal(ErrorCodes.BatchSignatureInvalidPhoneNumber, otherPhone.ErrorCode);
        // The matching number passes and the call reaches sealing, where the licence failure comes
        // unwrapped, unlike certificate signature start.
        await Assert.ThrowsAsync<LicenseException>(() => sign("+5511999990000"));
    }

    [Fact]
    public async Task AnElectronicSignatureBatchTakesOnlyTheUsersPendingActionsAndRequiresWhatTheyRequire()
    {
        var (mine, _) = await documentAsync(_ => new Melsano.Signer.Site.Entities.Signer
        {
            UserId = ana.Id, RequiredAuthenticationToSignElectronically = [AuthenticationTypes.SmsToken],
        });
        var (theirs, _) = await documentAsync(u => new Melsano.Signer.Site.Entities.Signer { UserId = u.Id, User = u });
        using var scope = host.Services.CreateScope();
        actAsAna(scope);
        var batches = scope.ServiceProvider.GetRequiredService<DocumentBatchService>();
        // Builds the batch entry for a document's first and only action.
        async Task<DocumentFlowActionModel> action(Guid id) => new() { DocumentId = id, FlowActionId = (await loadAsync(scope, id)).FlowActions[0].Id };

        var both = new CreateElectronicSignatureBatchRequest { Documents = [await action(mine), await action(theirs)] };
        // A batch containing an action of someone else's is rejected as a whole, not trimmed.
        var notMine = await Assert.ThrowsAnyAsync<ApiException<ErrorCodes>>(() => batches.CreateElectronicSignatureBatchAsync(both, false));
        var batch = await batches.CreateElectronicSignatureBatchAsync(new CreateElectronicSignatureBatchRequest { Documents = [await action(mine)] }, false);

        Assert.Equal(ErrorCodes.UserNotAllowedToSignThisDocument, notMine.ErrorCode);
        // Requirements come from the actions: the SMS token sets RequireSms, and nothing asks for
        // WhatsApp.
        Assert.True(batch.RequireSms);
        Assert.False(batch.RequireWhatsapp);
        Assert.Equal([mine], (await batches.GetElectronicSignatureBatchArgumentsAsync(batch)).GetDocumentIds());

        // A ticket for Ana's e-mail covering the same action; the public batch is built from it
        // alone.
        var ticket = await scope.ServiceProvider.GetRequiredService<Melsano.Signer.Site.Services.FlowActionTicketProvider>().IssueBatchActionInEmailTicketAsync(
            [new(mine, (await loadAsync(scope, mine)).FlowActions[0].Id, null)], ana.EmailAddress, ana.Id);
        var byTicket = await batches.CreatePublicElectronicSignatureBatchAsync(new CreatePublicElectronicSignatureBatchRequest { Ticket = ticket });
        // The public batch is still owned by Ana's agent and its arguments mark it IsPublic.
        Assert.Equal((ana.Id, true), (byTicket.AgentId, (await batches.GetElectronicSignatureBatchArgumentsAsync(byTicket)).IsPublic));
    }

    [Fact]
    public async Task AnElectronicSignatureBatchStartsOnlyOnceItsSignerIsAuthenticatedAsItRequires()
    {
        var (coded, _) = await documentAsync(_ => new Melsano.Signer.Site.Entities.Signer
        {
            UserId = ana.Id, RequiredAuthenticationToSignElectronically = [AuthenticationTypes.SmsToken],
        });
        var (plain, _) = await documentAsync(_ => new Melsano.Signer.Site.Entities.Signer { UserId = ana.Id, RequiredAuthenticationToSignElectronically = [AuthenticationTypes.EmailToken] });
        using var scope = host.Services.CreateScope();
        actAsAna(scope);
        var batches = scope.ServiceProvider.GetRequiredService<DocumentBatchService>();
        async Task<ElectronicSignatureBatch> batchAsync(Guid id) => await batches.CreateElectronicSignatureBatchAsync(new CreateElectronicSignatureBatchRequest
        {
            Documents = [new() { DocumentId = id, FlowActionId = (await loadAsync(scope, id)).FlowActions[0].Id }],
        }, false);
        var withCode = await batchAsync(coded);
        var withoutCode = await batchAsync(plain);

        // An SMS code that was never sent gives VALIDATION_CODE_NOT_FOUND and the batch does not
        // start.
        var noCode = await Assert.ThrowsAnyAsync<ApiException<ErrorCodes>>(() => batches.StartElectronicSignatureBatchAsync(withCode.Id, "127.0.0.1", new BatchElectronicSignatureRequest { SmsCode = "000000" }));
        // The e-mail-token batch starts without a code; the IP address and notification choice are
        // kept in its arguments for the job.
        var started = await batches.StartElectronicSignatureBatchAsync(withoutCode.Id, "127.0.0.1", new BatchElectronicSignatureRequest { SendNotifications = true });

        Assert.Equal(ErrorCodes.VALIDATION_CODE_NOT_FOUND, noCode.ErrorCode);
        Assert.Equal(DocumentBatchStatus.Running, started.Status);
        var arguments = await batches.GetElectronicSignatureBatchArgumentsAsync(started);
        Assert.True(arguments.SendNotifications);
        Assert.Equal("127.0.0.1", arguments.Evidences.IpAddress);
    }

    [Fact]
    public async Task ABatchApprovalApprovesTheUsersDocumentsAndReportsTheOthers()
    {
        // Ana's action has no User navigation; UserId alone ties it to her.
        var (mine, _) = await documentAsync(_ => new Approver { UserId = ana.Id });
        var (theirs, _) = await documentAsync(u => new Approver { UserId = u.Id, User = u });
        using var scope = host.Services.CreateScope();
        actAsAna(scope);

        // Each id gets its own result: Ana's single-step document is approved and concluded, while
        // the other fails without stopping the batch.
        var results = await scope.ServiceProvider.GetRequiredService<DocumentService>().ApproveBatchAsync(
            new Melsano.Signer.Api.Approval.BatchApprovalRequest { DocumentIds = [mine, theirs], DisableNotifications = true });

        Assert.True(results.Single(r => r.Id == mine).Success);
        Assert.False(results.Single(r => r.Id == theirs).Success);
        using var reader = host.Services.CreateScope();
        Assert.Equal(DocumentStatus.Concluded, (await loadAsync(reader, mine)).Status);
        Assert.Equal(DocumentStatus.InProgress, (await loadAsync(reader, theirs)).Status);
    }

    [Fact]
    public async Task ADocumentPastItsExpirationDateExpiresAndOneNotYetDueStaysInItsFlow()
    {
        var (due, _) = await documentAsync(u => new Approver { UserId = u.Id, User = u });
        var (notYet, _) = await documentAsync(u => new Approver { UserId = u.Id, User = u });
        using var scope = host.Services.CreateScope();
        actAsAna(scope);
        var documents = scope.ServiceProvider.GetRequiredService<DocumentService>();

        var doc = await loadAsync(scope, due);
        // The dates are set on the loaded entities only; the past one expires, and the future one
        // stays InProgress.
        doc.ExpirationDate = DateTimeOffset.Now.AddMinutes(-1);
        await documents.ExpireDocumentAsync(doc);
        var later = await loadAsync(scope, notYet);
        later.ExpirationDate = DateTimeOffset.Now.AddDays(1);
        await documents.ExpireDocumentAsync(later);

        using var reader = host.Services.CreateScope();
        Assert.Equal(DocumentStatus.Expired, (await loadAsync(reader, due)).Status);
        Assert.Equal(DocumentStatus.InProgress, (await loadAsync(reader, notYet)).Status);
    }

    [Fact]
    public async Task OnlyADocumentInItsFlowIsPausedAndOnlyAPausedOneResumed()
    {
        var (id, users) = await documentAsync(u => new Approver { UserId = u.Id, User = u });
        using var scope = host.Services.CreateScope();
        actAsAna(scope);
        var documents = scope.ServiceProvider.GetRequiredService<DocumentService>();
        var doc = await loadAsync(scope, id);
        var config = scope.ServiceProvider.GetRequiredService<Microsoft.Extensions.Options.IOptions<Melsano.Signer.Site.Configuration.AppGeneralConfig>>().Value;

        // The codes show the order of checks: the feature switch first, then resume of a document
        // not paused, then a canceled document, then a second pause.
        config.EnableDocumentPause = false;
        Assert.Equal(ErrorCodes.DOCUMENT_PAUSE_DISABLED, (await Assert.ThrowsAnyAsync<ApiException<ErrorCodes>>(() => documents.PauseAsync(doc, "wait"))).ErrorCode);
        config.EnableDocumentPause = true;
        Assert.Equal(ErrorCodes.DOCUMENT_NOT_PAUSED, (await Assert.ThrowsAnyAsync<ApiException<ErrorCodes>>(() => documents.ResumeAsync(doc))).ErrorCode);
        doc.Status = DocumentStatus.Canceled;
        Assert.Equal(ErrorCodes.DOCUMENT_CANCELED, (await Assert.ThrowsAnyAsync<ApiException<ErrorCodes>>(() => documents.PauseAsync(doc, "wait"))).ErrorCode);
        doc.Status = DocumentStatus.InProgress;
        await documents.PauseAsync(doc, "wait");
        Assert.Equal(ErrorCodes.DOCUMENT_ALREADY_PAUSED, (await Assert.ThrowsAnyAsync<ApiException<ErrorCodes>>(() => documents.PauseAsync(doc, "again"))).ErrorCode);
        // After pause and resume the saved status is InProgress again.
        await documents.ResumeAsync(doc);
        using var reader = host.Services.CreateScope();
        Assert.Equal(DocumentStatus.InProgress, (await loadAsync(reader, id)).Status);
    }

    [Fact]
    public async Task DeletingDocumentsInABatchDeletesEachFoundOneAndSkipsUnknownIds()
    {
        var (id, _) = await documentAsync(u => new Approver { UserId = u.Id, User = u });
        using var scope = host.Services.CreateScope();
        var claims = actAsAna(scope);

        // The unknown id produces no result entry, so exactly one result is expected.
        var results = await scope.ServiceProvider.GetRequiredService<DocumentService>().DeleteDocumentsAsync([id, Guid.NewGuid()], claims);

        Assert.True(Assert.Single(results).Success);
        using var reader = host.Services.CreateScope();
        var db = reader.ServiceProvider.GetRequiredService<AppDbContext>();
        // Deletion is soft: the row remains with IsDeleted set, and only IgnoreQueryFilters shows
        // it, so the usual query filter hides it.
        Assert.True((await db.Documents.IgnoreQueryFilters().SingleAsync(d => d.Id == id)).IsDeleted);
    }

    [Fact]
    public async Task ThePendingFlowActionsApiNamesEachDocumentsParticipantsUnlessSwitchedOff()
    {
        var (id, users) = await documentAsync(u => new Approver { UserId = u.Id, User = u }, u => new Approver { UserId = u.Id, User = u });
        using var scope = host.Services.CreateScope();
        actAsAna(scope);
        var documents = scope.ServiceProvider.GetRequiredService<DocumentService>();
        var request = new DocumentPendingFlowActionsRequest { DocumentIds = [id] };

        // Names are listed per action across steps, the waiting step included, P1 then P2.
        var response = await documents.SelectDocumentPendingFlowActionsAsync(request);
        // The switch lives in the container-wide options, so the next call sees it and fails with
        // FeatureDisabled.
        scope.ServiceProvider.GetRequiredService<Microsoft.Extensions.Options.IOptions<Melsano.Signer.Site.Configuration.AppGeneralConfig>>().Value.DisablePendingFlowActionsApi = true;
        var off = await Assert.ThrowsAnyAsync<ApiException<ErrorCodes>>(() => documents.SelectDocumentPendingFlowActionsAsync(request));

        Assert.Equal(["P1", "P2"], response.Actions.SelectMany(a => a.Names));
        Assert.Equal(ErrorCodes.FeatureDisabled, off.ErrorCode);
    }
}
