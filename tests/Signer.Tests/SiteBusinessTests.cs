/*
 * Exercises the site's business services as the test host's container resolves them, each test in
 * its own DI scope. The meeting test starts an HttpListener on a port picked once for the class.
 * Settings hands that port to the host, so MeetingService's calls for a token, a recording list
 * and a file all land on the listener. The other tests call controllers or services directly and
 * read the outcome back through AppDbContext or BlobStorage. Rows are seeded with addAsync, mostly
 * from the document() helper, under the fixture's org and user ana.
 */
using System.Net;
using System.Text;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Billing;
using Melsano.Signer.Api.Reports;
using Melsano.Signer.Api.Transactions;
using Melsano.Spa.Api;
using Melsano.Signer.Api.DocumentFlows;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Controllers;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Signer.Tests;

/// <summary>
/// The site's business services as Startup registers them: meetings against a local listener standing in
/// for Zoom, document flows.
/// </summary>
public class SiteBusinessTests : SignerHostTests
{
    /// <summary>
    /// The port is picked once for the class, so the host setting below and the listener in the
    /// first test agree on it.
    /// </summary>
    private static readonly int zoomPort = freePort();

    /// <summary>
    /// Points the host's Zoom:Url setting at the local listener, so the meeting service talks only
    /// to it.
    /// </summary>
    protected override string[] Settings => [$"--Zoom:Url=http://127.0.0.1:{zoomPort}"];

    [Fact]
    public async Task MeetingRecordingIsStoredFromZoomsPreferredVideoAndAnExpiredMeetingWithoutOneIsRemoved()
    {
        // using disposes the listener when the test ends, which stops the serving loop below.
        using var zoom = new HttpListener();
        zoom.Prefixes.Add($"http://127.0.0.1:{zoomPort}/");
        zoom.Start();
        // Serves one request at a time while the listener runs. The task is discarded and never
        // awaited by the test.
        _ = Task.Run(async () =>
        {
            while (zoom.IsListening)
            {
                var context = await zoom.GetContextAsync();
                var path = context.Request.Url!.AbsolutePath;
                // Only three paths answer 200. /files/speaker, /files/audio and the recordings of
                // meeting gone all get 404. The file is served only with the token from
                // /oauth/token, so the service has to fetch a token first and send it as a bearer
                // token.
                var (status, body) = path switch
                {
                    "/oauth/token" => (200, """{"access_token":"t"}"""),
                    "/v2/meetings/recorded/recordings" => (200, "{\"start_time\":\"2026-12-01T10:00:00Z\",\"recording_files\":["
                        + file("MP4", "active_speaker", "speaker") + "," + file("M4A", "audio_only", "audio") + "," + file("MP4", "shared_screen_with_speaker_view", "screen") + "]}"),
                    "/files/screen" when context.Request.Headers["Authorization"] == "Bearer t" => (200, "screen video"),
                    _ => (404, "{}"),
                };
                context.Response.StatusCode = status;
                await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(body));
                // Closing sends the response. Without it the client keeps waiting for the body to
                // end.
                context.Response.Close();
            }
        });
        var doc = await addAsync(document());
        // recorded has a recording list on the listener and is dated now.
        var recorded = await addAsync(new Meeting { Id = Guid.NewGuid(), DocumentId = doc.Id, ExternalMeetingId = "recorded", Date = DateTimeOffset.Now });
        // gone is two days old and its recordings path answers 404: an expired meeting without a
        // recording.
        var gone = await addAsync(new Meeting { Id = Guid.NewGuid(), DocumentId = doc.Id, ExternalMeetingId = "gone", Date = DateTimeOffset.Now.AddDays(-2) });
        using var scope = host.Services.CreateScope();
        var meetings = scope.ServiceProvider.GetRequiredService<MeetingService>();

        // Both meetings get the same status value, so what happens to each rests only on the
        // listener's answer and the meeting's date.
        await meetings.UpdateStatusAsync(recorded.Id, 1);
        await meetings.UpdateStatusAsync(gone.Id, 1);

        var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
        // SingleAsync also proves that gone is no longer returned for the document.
        var stored = await db.Meetings.AsNoTracking().SingleAsync(m => m.DocumentId == doc.Id);
        Assert.Equal(recorded.Id, stored.Id);
        Assert.True(stored.HasRecording);
        // The blob holds the body of /files/screen. Of two MP4 files and one M4A, the
        // shared-screen video is the one downloaded, since the others would meet a 404.
        Assert.Equal("screen video", Encoding.UTF8.GetString(await scope.ServiceProvider.GetRequiredService<BlobStorage>().GetIfExistsAsync(BlobStorageFolders.VideoConferences, stored.RecordingStorageId)));
    }

    [Fact]
    public async Task AMeetingRecordingIsReachedAndDeletedOnlyThroughItsOwnDocument()
    {
        // A second document of the same organization, used to reach the meeting through the wrong
        // document.
        var other = await addAsync(document());
        var doc = await addAsync(document());
        var meeting = await addAsync(new Meeting { Id = Guid.NewGuid(), DocumentId = doc.Id, ExternalMeetingId = "recorded", Date = DateTimeOffset.Now, HasRecording = true });
        using var scope = host.Services.CreateScope();
        var documents = controller<DocumentsController>(scope);
        // Deletion is checked through the IsDeleted flag, so query filters are ignored to still
        // see the row once the flag is set.
        async Task<bool> deletedAsync() => await scope.ServiceProvider.GetRequiredService<AppDbContext>().Meetings.IgnoreQueryFilters().AsNoTracking().AnyAsync(m => m.Id == meeting.Id && m.IsDeleted);

        // Both calls through the other document fail with MeetingNotFound, and the refused delete
        // leaves the row untouched.
        var ticket = await Assert.ThrowsAnyAsync<Melsano.Spa.Engine.ApiException<ErrorCodes>>(() => documents.GetMeetingDownloadTicket(other.Id, meeting.Id));
        var delete = await Assert.ThrowsAnyAsync<Melsano.Spa.Engine.ApiException<ErrorCodes>>(() => documents.DeleteMeeting(other.Id, meeting.Id));
        Assert.False(await deletedAsync());
        // Through its own document the meeting yields a ticket with a Location and can then be
        // deleted.
        Assert.NotNull((await documents.GetMeetingDownloadTicket(doc.Id, meeting.Id)).Location);
        await documents.DeleteMeeting(doc.Id, meeting.Id);

        Assert.Equal((ErrorCodes.MeetingNotFound, ErrorCodes.MeetingNotFound), (ticket.ErrorCode, delete.ErrorCode));
        Assert.True(await deletedAsync());
    }

    [Fact]
    public async Task DocumentFlowIsCreatedWithItsStepsOnlyWithAnActionAndReadBack()
    {
        using var scope = host.Services.CreateScope();
        // Built with the Manager role for the calling user.
        var flows = controller<FlowsController>(scope, Roles.Manager);
        // The request starts with no flow actions. The same object is reused for the successful
        // call once actions are added.
        var request = new DocumentFlowCreateRequest { Name = "two steps", OrganizationId = org.Id, FlowActions = [], Observers = [] };

        var empty = await Assert.ThrowsAnyAsync<Melsano.Spa.Engine.ApiException<ErrorCodes>>(() => flows.Create(request));
        // Two actions at steps 1 and 2: an approver given by e-mail, then Ana as signer under her
        // fixture address.
        request.FlowActions =
        [
            new FlowActionCreateModel { Type = FlowActionType.Approver, Step = 1, User = new ParticipantUserModel { Name = "Bia", Email = "bia@example.com", Identifier = "11144477735" } },
            new FlowActionCreateModel { Type = FlowActionType.Signer, Step = 2, User = new ParticipantUserModel { Name = "Ana", Email = ana.EmailAddress, Identifier = "52998224725" } },
        ];
        var flow = await flows.Create(request);
        var details = await flows.Get(flow.Id);

        Assert.Equal(ErrorCodes.DocumentFlowActionCountNotMet, empty.ErrorCode);
        Assert.Equal("two steps", details.Name);
        // Actions come back in step order, the approver before the signer.
        Assert.Equal(["bia@example.com", ana.EmailAddress], details.FlowActions.Select(a => a.User!.Email));
    }

    [Fact]
    public async Task BillingPlanIsKeptWithItsPriceTableAndAPrepaidOneIsRefusedWhilePaymentsAreDisabled()
    {
        using var scope = host.Services.CreateScope();
        // The returned controller is unused. The call is made only for what it sets up in the
        // scope before services are resolved.
        controller<FlowsController>(scope);
        var plans = scope.ServiceProvider.GetRequiredService<BillingPlanService>();
        List<TransactionPriceModel> prices = [new() { TransactionType = TransactionTypes.Document, PricingType = TransactionPricingTypes.FixedPrice, Price = 2.5m }];

        // A prepaid plan is refused while payments are disabled on this host, and the refusal
        // writes nothing.
        var prepaid = await Assert.ThrowsAnyAsync<Melsano.Spa.Engine.ApiException<ErrorCodes>>(() => plans.CreateAsync(new BillingPlanData { Name = "pre", IsPrepaid = true, Price = 10, PriceTable = prices }));
        var plan = await plans.CreateAsync(new BillingPlanData { Name = "post", PriceTable = prices, NotifiedEmails = ["billing@example.com"] });

        Assert.Equal(ErrorCodes.CannotEditPrepaidPlansWhenPaymentsAreDisabled, prepaid.ErrorCode);
        // SingleAsync proves that only the postpaid plan was stored.
        var stored = await scope.ServiceProvider.GetRequiredService<AppDbContext>().BillingPlans.AsNoTracking().SingleAsync();
        Assert.Equal((plan.Id, "post"), (stored.Id, stored.Name));
        // CreationDate is stamped when the plan is created, so it falls within the last five
        // minutes.
        Assert.True(stored.CreationDate > DateTimeOffset.Now.AddMinutes(-5));
        Assert.Equal(2.5m, Assert.Single(plan.PriceTable).Price);
    }

    [Fact]
    public async Task BlockedRecipientIsBlockedOnceAndUnblockedByItsNumber()
    {
        using var scope = host.Services.CreateScope();
        controller<FlowsController>(scope);
        var blocked = scope.ServiceProvider.GetRequiredService<BlockedRecipientService>();

        // The same recipient is blocked twice, from two IPs.
        await blocked.CreateAsync("bia@example.com", "127.0.0.1");
        await blocked.CreateAsync("bia@example.com", "127.0.0.2");
        var listed = await blocked.ListPaginatedAsync(new PaginatedSearchParams { Limit = 10 });
        // Only one entry exists, and it keeps the first call's IP, as checked below.
        var entry = Assert.Single(listed.Items);
        // An id one past the entry's matches nothing. The call raises no error and the recipient
        // stays blocked.
        await blocked.DeleteAsync(entry.Id + 1);
        Assert.True(await blocked.CheckBlockedAsync("bia@example.com"));
        await blocked.DeleteAsync(entry.Id);

        Assert.Equal(("bia@example.com", "127.0.0.1"), (entry.Recipient, entry.Ip));
        Assert.False(await blocked.CheckBlockedAsync("bia@example.com"));
    }

    [Fact]
    public async Task OrganizationDocumentsReportIsWrittenAsCsvForThePeriodAndRefusedForAnEmptyOne()
    {
        var doc = await addAsync(document());
        using var scope = host.Services.CreateScope();
        var reports = controller<ReportsController>(scope);
        // UTC now anchors both periods. The document was just created, so it falls only in the
        // second period.
        var now = DateTime.UtcNow;

        // Three to two days ago holds no document, so the report is refused.
        var empty = await Assert.ThrowsAnyAsync<Melsano.Spa.Engine.ApiException<ErrorCodes>>(() => reports.GenerateOrganizationDocumentsReportAsync(org.Id,
            new DocumentsReportByDateRequest { StartDateUtc = now.AddDays(-3), EndDateUtc = now.AddDays(-2), Type = ReportFileTypes.Csv }));
        var ticket = await reports.GenerateOrganizationDocumentsReportAsync(org.Id,
            new DocumentsReportByDateRequest { StartDateUtc = now.AddDays(-1), EndDateUtc = now.AddDays(1), Type = ReportFileTypes.Csv });
        // The ticket's Location carries reports/ followed by a 36-character GUID, which names the
        // CSV blob in the Temp folder.
        var id = System.Text.RegularExpressions.Regex.Match(ticket.Location, "reports/([0-9a-f-]{36})").Groups[1].Value;
        var csv = Encoding.UTF8.GetString(await scope.ServiceProvider.GetRequiredService<BlobStorage>().GetIfExistsAsync(BlobStorageFolders.Temp, id));

        Assert.Equal(ErrorCodes.NoDocumentsFoundInTheSelectedPeriod, empty.ErrorCode);
        // The CSV lists the document's id and its name, contract.
        Assert.Contains(doc.Id.ToString(), csv);
        Assert.Contains("contract", csv);
    }

    [Fact]
    public async Task DeletedDocumentIsRestoredIntoTheFolderItWasDeletedFromAndALiveOneIsRefused()
    {
        var folder = await addAsync(new Folder { Id = Guid.NewGuid(), Name = "contracts", SubscriptionId = org.Id, CreationDate = DateTimeOffset.Now, UpdateDate = DateTimeOffset.Now });
        // Marked deleted before it is saved, and recording the folder it was deleted from.
        var deleted = document();
        (deleted.IsDeleted, deleted.DeletedFromFolderId) = (true, folder.Id);
        await addAsync(deleted);
        var live = await addAsync(document());
        using var scope = host.Services.CreateScope();
        controller<FlowsController>(scope);
        var documents = scope.ServiceProvider.GetRequiredService<Melsano.Signer.Site.Business.Repositories.DocumentRepository>();
        var restore = scope.ServiceProvider.GetRequiredService<DocumentRestoreService>();
        // The current agent of the scope's business context, passed to the restore as the acting
        // agent.
        var agent = scope.ServiceProvider.GetRequiredService<BusinessService>().CurrentAgent;

        // includeDeleted is needed to load the deleted document. The live one is loaded the same
        // way for a like-for-like call.
        var liveDoc = await documents.SelectByIdAsync(live.Id, includeDeleted: true);
        var refused = await Assert.ThrowsAnyAsync<Melsano.Spa.Engine.ApiException<ErrorCodes>>(() => restore.RestoreDeletedDocumentAsync(liveDoc, agent, []));
        var result = await restore.RestoreDeletedDocumentAsync(await documents.SelectByIdAsync(deleted.Id, includeDeleted: true), agent, []);
        // The restore's changes reach the database through this save on the scope's context,
        // before they are read back.
        await scope.ServiceProvider.GetRequiredService<AppDbContext>().SaveChangesAsync();

        Assert.Equal(ErrorCodes.DOCUMENT_NOT_DELETED, refused.ErrorCode);
        // The original folder still exists, so the result names it and OriginalFolderNotFound is
        // false.
        Assert.Equal(("contracts", false), (result.FolderName, result.OriginalFolderNotFound));
        var restored = await scope.ServiceProvider.GetRequiredService<AppDbContext>().Documents.AsNoTracking().SingleAsync(d => d.Id == deleted.Id);
        // After the restore the document is not deleted, sits in the folder, and no longer records
        // where it was deleted from.
        Assert.Equal((false, folder.Id, null), (restored.IsDeleted, restored.FolderId, restored.DeletedFromFolderId));
    }

    /// <summary>
    /// One completed entry of a recording list, whose download_url points at the listener's
    /// /files/{name}. Doubled braces are literal braces in the interpolated string.
    /// </summary>
    private static string file(string type, string recordingType, string name)
        => $"{{\"file_type\":\"{type}\",\"recording_type\":\"{recordingType}\",\"status\":\"completed\",\"download_url\":\"http://127.0.0.1:{zoomPort}/files/{name}\"}}";

    /// <summary>
    /// A minimal in-progress PDF document of the fixture organization, created by Ana. Key is the
    /// first 10 hex digits of a new GUID, so each call gets its own key.
    /// </summary>
    private Document document() => new()
    {
        Id = Guid.NewGuid(), Name = "contract", Key = Guid.NewGuid().ToString("N")[..10], Filename = "contract.pdf", FileSize = 1,
        MimeType = "application/pdf", ChecksumMd5 = "0", FileStorageId = Guid.NewGuid().ToString(), Status = DocumentStatus.InProgress,
        SignedDocument = new SignedDocument { Id = Guid.NewGuid() }, CreatedById = ana.Id, SubscriptionId = org.Id,
        CreationDate = DateTimeOffset.Now, UpdateDate = DateTimeOffset.Now,
    };

    /// <summary>
    /// Binding port 0 lets the OS pick a free loopback port. The port is read and then released for
    /// the listener to take.
    /// </summary>
    private static int freePort()
    {
        var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }
}
