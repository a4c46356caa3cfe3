/*
 * Starts the whole site in process on a TestServer, against a new Postgres database named per
 * test, with background jobs off and SMS going to a simulator. Each test seeds one organization
 * and two users. It then calls the site over HTTP as an administrator, as a member, or anonymously
 * with action-link tickets, and checks the results in the database, the Hangfire queue, the
 * captured log lines, a local HTTP listener, or a downloaded PDF. The class registers itself as a
 * logger provider, so the simulator's SMS text can be read from the logs list. Jobs that would
 * normally run in the background are run by hand where a test needs their effect.
 */
using System.Net;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Hangfire;
using iTextSharp.text.pdf;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Jobs;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Engine;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.TestHost;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using StandIns;
using Xunit;

namespace Signer.Tests;

/// <summary>
/// Over HTTP, the site as its Program builds it (served after the start stopped at the PKI SDK licence): the
/// organization's administrator and a member call with API keys, signers act through their action links' tickets
/// with the codes the site sent them (read where the mail or SMS would carry them). Multi-signer flows, template
/// documents, invites, the SMS code, HMAC webhooks and webhooks without authentication, the marks a cosigned document's download draws,
/// a signer added to a concluded flow, a simple signature on a document already signed, a signer's pending signature tickets.
/// </summary>
[Collection(SignerSite.Collection)]
public class SignerFlowFixesTests : IAsyncLifetime, ILoggerProvider, ILogger
{
    private const string Docx = "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
    /// <summary>
    /// Assigned in InitializeAsync; xUnit builds a new class instance per test, so every test gets
    /// its own host, database, organization and users.
    /// </summary>
    private IHost host = null!;
    private HttpClient admin = null!, member = null!, anyone = null!;
    private readonly GraphServer graph = new("drive-1");
    /// <summary>
    /// Filled from several threads by the logging pipeline, which is why Log locks on the list.
    /// </summary>
    private readonly List<string> logs = [];
    /// <summary>
    /// The organization the callers act for; its Id is passed to every caller and to the webhook
    /// and template routes.
    /// </summary>
    private readonly Subscription org = new() { Id = Guid.NewGuid(), Name = "Org", CreationDate = DateTimeOffset.Now, UpdateDate = DateTimeOffset.Now };
    private readonly User ana = new() { Id = Guid.NewGuid(), Name = "Ana", Subject = "sub-ana", EmailAddress = "ana@example.com" };
    private readonly User bia = new() { Id = Guid.NewGuid(), Name = "Bia", Subject = "sub-bia", EmailAddress = "bia@example.com" };

    public async Task InitializeAsync()
    {
        // The database name carries a new Guid, so each test migrates and uses an empty database
        // of its own. The blob path is a new temporary directory, and Graph calls go to the local
        // GraphServer.
        host = Melsano.Signer.Site.Program.CreateHostBuilder([
            "--General:DatabaseProvider=Postgres", "--General:AutoUpdateDatabase=true", "--Oidc:Enabled=false",
            $"--ConnectionStrings:DefaultConnection={SignerSite.Server};Database=signer_host_{Guid.NewGuid():N}",
            "--BlobStorage:Type=FileSystem", $"--BlobStorage:Path={Directory.CreateTempSubdirectory("signer-host").FullName}",
            "--General:SiteUrl=https://signer.example.com/", "--PkiSuite:SdkLicense=AAAA", "--General:ProcessBackgroundJobs=false",
            "--General:SiteName=Signer", "--SignatureTypes:Enabled=true", "--ElectronicSignature:Enabled=true",
            "--ElectronicSignature:EnableSmsAuthentication=true", "--SMS:Type=Simulator", "--VisualRepresentation:Enabled=true",
            $"--Graph:Endpoint={graph.Url}v1.0", "--Graph:DriveId=drive-1",
            "--Logging:LogLevel:Default=Warning", "--hostBuilder:reloadConfigOnChange=false",
        ]).ConfigureServices(s => s.AddSingleton<IServer, TestServer>()).ConfigureLogging(l => l.AddProvider(this)).Build();
        // The SPA start is expected to throw; the generic StartAsync after it is what actually
        // serves the host.
        await Assert.ThrowsAnyAsync<Exception>(() => host.StartMelsanoSpaAsync());
        await host.StartAsync();
        using (var scope = host.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            // Seeded before any caller is created, because both the callers and the signers refer
            // to these rows.
            db.AddRange(org, ana, bia);
            await db.SaveChangesAsync();
        }
        admin = await callerAsync(Roles.Administrator);
        member = await callerAsync(Roles.Signer);
        // Has no credentials, and is used for the ticket-based public routes.
        anyone = host.GetTestServer().CreateClient();
    }

    public async Task DisposeAsync()
    {
        await host.StopAsync();
        // Runs after the host has stopped, and before the Graph server is disposed.
        await SignerSite.StopAsync(host);
        graph.Dispose();
    }

    // The simulator's SMS lines.
    public ILogger CreateLogger(string categoryName) => this;
    /// <summary>
    /// Empty because the provider holds nothing to release; the logs list lives as long as the test
    /// instance.
    /// </summary>
    public void Dispose() { }
    public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;
    /// <summary>
    /// Reports every level as enabled, so whatever reaches this provider is recorded.
    /// </summary>
    public bool IsEnabled(LogLevel logLevel) => true;
    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
    {
        lock (logs) logs.Add(formatter(state, exception));
    }

    private Task<HttpClient> callerAsync(Roles role, params RootRoles[] rootRoles) => SignerSite.CallerAsync(host, org.Id, role, rootRoles);

    /// <summary>
    /// Each read uses a new scope and DbContext, so it queries the database rather than entities
    /// tracked by an earlier context.
    /// </summary>
    private async Task<T> readAsync<T>(Func<AppDbContext, Task<T>> read)
    {
        using var scope = host.Services.CreateScope();
        return await read(scope.ServiceProvider.GetRequiredService<AppDbContext>());
    }

    private static async Task<JToken> jsonAsync(Task<HttpResponseMessage> call)
    {
        var response = await call;
        var body = await response.Content.ReadAsStringAsync();
        // Fails with the response body as the message, so a failing call shows the site's error
        // text.
        Assert.True(response.IsSuccessStatusCode, body);
        return JToken.Parse(body);
    }

    private async Task<string> uploadAsync(byte[] content, string name, string contentType)
    {
        using var form = new MultipartFormDataContent { { new ByteArrayContent(content) { Headers = { ContentType = new(contentType) } }, "file", name } };
        // The upload route answers with an id, and the document and template requests later refer
        // to the file by that id.
        return (string)(await jsonAsync(admin.PostAsync("api/uploads", form)))["id"]!;
    }

    /// <summary>
    /// With sms set, the signer must use an SMS code instead of an email code, and a phone is
    /// given; otherwise the phone is null.
    /// </summary>
    private static object signer(User user, int step, bool sms = false) => new
    {
        type = "Signer", step, allowElectronicSignature = true, requireSmsAuthenticationToSignElectronically = sms, disableEmailAuthenticationToSignElectronically = sms,
        user = new { id = user.Id, name = user.Name, email = user.EmailAddress, phone = sms ? "+5511999991234" : null },
    };

    /// <summary>A one-page PDF, its signature simple (else of the given type), for the given signers.</summary>
    private Task<Guid> createAsync(params object[] signers) => createAsync("Simple", signers);

    /// <summary>
    /// Uploads a fresh one-page PDF, then creates the document. The route answers with an array,
    /// and the first element's documentId is returned.
    /// </summary>
    private async Task<Guid> createAsync(string signatureType, object[] signers)
    {
        var upload = await uploadAsync(SignerHostTests.pdf(), "contract.pdf", "application/pdf");
        return (Guid)(await jsonAsync(admin.PostAsJsonAsync("api/documents", new
        {
            files = new[] { new { id = upload, name = "contract.pdf", displayName = "Contract", contentType = "application/pdf" } },
            signatureType, flowActions = signers, observers = Array.Empty<object>(),
        })))[0]!["documentId"]!;
    }

    /// <summary>The signer's action link (asked by the organization's application): the document key and ticket.</summary>
    private async Task<(string key, string ticket)> linkAsync(Guid document, User user)
    {
        // The administrator asks for the link by the signer's email, so each user gets a link that
        // carries their own ticket.
        var url = new Uri((string)(await jsonAsync(admin.PostAsJsonAsync($"api/documents/{document}/action-url", new { emailAddress = user.EmailAddress })))["url"]!);
        // Takes the fourth path segment as the key. For a path /a/b/K/ the segments are "/", "a/",
        // "b/", "K/", which gives K once the slash is trimmed. The ticket is read from the query
        // string.
        return (url.Segments[3].TrimEnd('/'), HttpUtility.ParseQueryString(url.Query)["ticket"]!);
    }

    /// <summary>
    /// SingleAsync throws unless there is exactly one code row for the user when it is read.
    /// </summary>
    private Task<string> codeAsync(User user)
        => readAsync(db => db.ElectronicSignatureAuthenticationCodes.Where(c => c.UserId == user.Id).Select(c => c.Code).SingleAsync());

    /// <summary>
    /// The order matters: get the ticket, ask for an email code with it, read that code from the
    /// database, and only then post the electronic signature with the ticket and the code.
    /// </summary>
    private async Task<HttpResponseMessage> signAsync(Guid document, User user, object[]? positions = null)
    {
        var (key, ticket) = await linkAsync(document, user);
        await jsonAsync(anyone.PostAsJsonAsync("api/documents/public/email-authentication-code", new { ticket }));
        return await anyone.PostAsJsonAsync($"api/documents/keys/{key}/electronic-signature", new { ticket, emailCode = await codeAsync(user), signaturePositions = positions });
    }

    [Fact]
    public async Task Two_signers_in_turn_or_in_one_step_conclude_the_document_and_a_signature_without_image_is_stamped()
    {
        // The sequential document puts bia in step 2 after ana; the parallel one puts both in step
        // 1.
        var sequential = await createAsync(signer(ana, 1), signer(bia, 2));
        var parallel = await createAsync(signer(ana, 1), signer(bia, 1));

        foreach (var document in new[] { sequential, parallel })
        {
            // Ana signs the sequential document on a position of page 1, with no image of her own: the placeholder stamp.
            var signed = await signAsync(document, ana, document == sequential ? [new { pageNumber = 1, topLeftX = 100, topLeftY = 100, width = 120, height = 60 }] : null);
            Assert.Equal(HttpStatusCode.OK, signed.StatusCode);
            // After the first of two signatures both documents are still in progress, whatever the
            // step layout.
            Assert.Equal(DocumentStatus.InProgress, await readAsync(db => db.Documents.Where(d => d.Id == document).Select(d => d.Status).SingleAsync()));
            Assert.Equal(HttpStatusCode.OK, (await signAsync(document, bia)).StatusCode);
            Assert.Equal(DocumentStatus.Concluded, await readAsync(db => db.Documents.Where(d => d.Id == document).Select(d => d.Status).SingleAsync()));
        }
        // Only the sequential document was given a position, so exactly one mark is expected for
        // it.
        var mark = await readAsync(db => db.DocumentMarks.SingleAsync(m => m.DocumentId == sequential));
        // A signature mark ready to be stamped but with no image storage id, because ana had no
        // image of her own.
        Assert.Equal((DocumentMarkType.Signature, true, (string?)null), (mark.Type, mark.IsReadyToBeStamped, mark.ImageStorageId));
    }

    [Fact]
    public async Task A_signer_added_to_a_concluded_documents_flow_is_told_and_reminded_to_sign()
    {
        var document = await createAsync(signer(ana, 1));
        Assert.Equal(HttpStatusCode.OK, (await signAsync(document, ana)).StatusCode);
        // With ana as the only signer, her signature concludes the document before the flow is
        // changed.
        Assert.Equal(DocumentStatus.Concluded, await readAsync(db => db.Documents.Where(d => d.Id == document).Select(d => d.Status).SingleAsync()));

        // Adds bia in step 2 to a flow that is already concluded.
        await jsonAsync(admin.PostAsJsonAsync($"api/documents/{document}/flow", new { addedFlowActions = new[] { signer(bia, 2) } }));

        var action = await readAsync(db => db.Signers.SingleAsync(s => s.DocumentId == document && s.UserId == bia.Id));
        Assert.Equal(ActionStatus.Pending, action.Status);
        Assert.True(await readAsync(db => db.Notifications.AnyAsync(n => n.DocumentId == document && n.Recipient == bia.EmailAddress)));
        // The reminder is tied to the new action's id, the one read just above.
        Assert.True(await readAsync(db => db.Reminders.AnyAsync(r => r.FlowActionId == action.Id)));
    }

    [Fact]
    public async Task A_simple_signature_keeps_the_signed_file_the_document_already_has()
    {
        var document = await createAsync(signer(bia, 1));
        // The signed file an earlier signature left (certificate signatures stop at the PKI SDK licence here).
        var cms = Guid.NewGuid().ToString();
        // Stores a PDF in the CMS folder under a new id and points the document's SignedDocument
        // at it, as an earlier signature would have left it.
        using (var scope = host.Services.CreateScope())
        {
            await scope.ServiceProvider.GetRequiredService<BlobStorage>().PutAsync(BlobStorageFolders.CMS, cms, SignerHostTests.pdf());
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            (await db.Documents.Include(d => d.SignedDocument).SingleAsync(d => d.Id == document)).SignedDocument.CMSStorageId = cms;
            await db.SaveChangesAsync();
        }

        Assert.Equal(HttpStatusCode.OK, (await signAsync(document, bia)).StatusCode);

        // The simple signature must leave CMSStorageId unchanged.
        Assert.Equal(cms, await readAsync(db => db.Documents.Where(d => d.Id == document).Select(d => d.SignedDocument.CMSStorageId).SingleAsync()));
        // Looks through the first 100 jobs enqueued on the low queue for an IDeleteBlobJob whose
        // second argument is the CMS id. None may exist, so the existing signed file is not
        // scheduled for deletion.
        Assert.DoesNotContain(JobStorage.Current.GetMonitoringApi().EnqueuedJobs(HangfireQueues.Low, 0, 100),
            j => j.Value.Job.Type == typeof(IDeleteBlobJob) && j.Value.Job.Args[1] as string == cms);
    }

    [Fact]
    public async Task A_signers_pending_signature_tickets_are_for_their_own_actions_only()
    {
        // Both signers are in step 1, so each has a signature pending at the same time.
        var document = await createAsync(signer(ana, 1), signer(bia, 1));
        var (key, ticket) = await linkAsync(document, ana);

        // The ticket is escaped because it is placed in the query string by hand.
        var info = await jsonAsync(anyone.GetAsync($"api/documents/keys/{key}?ticket={Uri.EscapeDataString(ticket)}&getPendingSignatureTickets=true"));

        // Only one ticket comes back for ana, although two signatures are pending.
        Assert.Single(info["pendingSignatureTickets"]!);
    }

    [Fact]
    public async Task The_organizations_administrator_creates_a_document_from_a_word_template()
    {
        // Builds a Word document in memory whose only paragraph holds the {Name} placeholder.
        var docx = new MemoryStream();
        using (var word = WordprocessingDocument.Create(docx, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
            word.AddMainDocumentPart().Document = new DocumentFormat.OpenXml.Wordprocessing.Document(new Body(new Paragraph(new Run(new Text("Contract of {Name}")))));
        var upload = await uploadAsync(docx.ToArray(), "contract.docx", Docx);
        var template = (string)(await jsonAsync(admin.PostAsJsonAsync("api/templates", new
        {
            name = "Contract", organizationId = org.Id, isEnabled = true, signatureType = "Simple", fileType = "Docx",
            file = new { id = upload, name = "contract.docx", contentType = Docx },
            fields = new[] { new { key = "Name", name = "Name", type = "Text", isRequired = true } }, recipients = Array.Empty<object>(),
        })))["id"]!;
        // The template is read back to get the field's generated id, because field values are
        // keyed by that id and not by the key Name.
        var field = (string)(await jsonAsync(admin.GetAsync($"api/templates/{template}")))["fields"]![0]!["id"]!;

        // The request has no files of its own; the content comes from the template with its field
        // filled in.
        var created = await admin.PostAsJsonAsync("api/documents", new
        {
            templateId = template, templateFieldValues = new Dictionary<string, string> { [field] = "Ana" },
            files = Array.Empty<object>(), flowActions = new[] { signer(ana, 1) }, observers = Array.Empty<object>(),
        });

        Assert.Equal(HttpStatusCode.OK, created.StatusCode);
    }

    [Fact]
    public async Task A_members_invite_granting_the_administrator_role_is_refused()
    {
        var invite = new { emailAddress = "eve@example.com", inviteAuthorizationData = new { authorizationData = new { roles = new[] { "Admin" } } } };

        // The member is refused before any invite exists.
        Assert.Equal(HttpStatusCode.Forbidden, (await member.PostAsJsonAsync("api/invites", invite)).StatusCode);
        var id = (string)(await jsonAsync(admin.PostAsJsonAsync("api/invites", invite)))["invite"]!["id"]!;
        // After the administrator has created the invite, the member still may neither read its
        // claim code nor fulfill it.
        Assert.Equal(HttpStatusCode.Forbidden, (await member.GetAsync($"api/invites/{id}/claim-code")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await member.PostAsJsonAsync($"api/invites/{id}/fulfill", new { userId = bia.Id })).StatusCode);
        // The administrator fulfills the same invite for bia.
        Assert.Equal(HttpStatusCode.OK, (await admin.PostAsJsonAsync($"api/invites/{id}/fulfill", new { userId = bia.Id })).StatusCode);
    }

    [Fact]
    public async Task An_sms_code_is_sent_as_one_text_with_the_code()
    {
        var document = await createAsync(signer(ana, 1, sms: true));
        var (_, ticket) = await linkAsync(document, ana);

        // Asking for the SMS code only creates a notification row; with background jobs off,
        // nothing is sent yet.
        await jsonAsync(anyone.PostAsJsonAsync("api/documents/public/sms-authentication-code", new { ticket }));
        // The notify job, as Hangfire runs it.
        var notification = await readAsync(db => db.Notifications.Where(n => n.Recipient == "+5511999991234").Select(n => n.Id).SingleAsync());
        using (var scope = host.Services.CreateScope())
            await scope.ServiceProvider.GetRequiredService<INotifyJob>().RunAsync(notification, JobCancellationToken.Null);

        // Exactly one log line may carry the simulation marker, so the code goes out as a single
        // text.
        var sent = Assert.Single(logs, l => l.Contains("[SMS SIMULATION]"));
        Assert.Contains($"+5511999991234: \"Your code to sign on Signer is {await codeAsync(ana)}.\"", sent);
    }

    /// <summary>An organization webhook to a listener here, created by the administrator: the webhook, its test delivery's headers and body.</summary>
    private async Task<(JToken webhook, System.Collections.Specialized.NameValueCollection headers, string body)> webhookTestAsync(string authType)
    {
        // Binding to port 0 makes the system choose a free port. The probe is stopped at once, so
        // that HttpListener can use that port.
        var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/hooks/");
        listener.Start();
        var webhook = await jsonAsync(admin.PostAsJsonAsync($"api/organizations/{org.Id}/webhooks",
            new { authType, url = $"http://127.0.0.1:{port}/hooks/", enabled = true, eventTypes = Array.Empty<string>() }));

        // Started without being awaited, so the listener below can accept the delivery and answer
        // it. Its result is awaited only after the response is closed.
        var testing = jsonAsync(admin.PostAsJsonAsync($"api/organizations/{org.Id}/webhooks/{webhook["id"]}/test", new { }));
        var context = await listener.GetContextAsync();
        var body = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
        // Answers the delivery with 204 and closes it, which lets the test call complete.
        context.Response.StatusCode = 204;
        context.Response.Close();
        await testing;
        return (webhook, context.Request.Headers, body);
    }

    [Fact]
    public async Task An_hmac_header_organization_webhook_arrives_signed_with_its_secret()
    {
        var (webhook, headers, body) = await webhookTestAsync("HmacHeader");

        var signature = headers[WebhookSender.SignatureHeader];
        // The header has the form "t=<ts>,v1=<hex>": the part before the first comma, minus "t=",
        // gives the timestamp. For "t=123,v1=ab" that is 123. The header is null-conditional, so a
        // missing header leaves ts null and the equality below fails.
        var ts = signature?.Split(',')[0]["t=".Length..];
        var secret = Encoding.UTF8.GetBytes((string)webhook["generatedSecret"]!);
        // The expected value is an HMAC-SHA256 of the timestamp, a dot and the body, keyed with
        // the webhook's generated secret as UTF-8, written in lowercase hex.
        Assert.Equal($"t={ts},v1={Convert.ToHexString(HMACSHA256.HashData(secret, Encoding.UTF8.GetBytes(ts + "." + body))).ToLowerInvariant()}", signature);
    }

    [Fact]
    public async Task An_organization_webhook_without_authentication_is_created_and_delivered()
    {
        var (_, headers, body) = await webhookTestAsync("NoAuth");

        // With NoAuth the delivery carries no Authorization header at all.
        Assert.Null(headers["Authorization"]);
        Assert.NotEmpty(body);
    }

    [Fact]
    public async Task A_cosigned_documents_download_with_marks_draws_the_signature_and_its_signer()
    {
        // A CosignedDocument with one step-1 signer and a signature mark placed in advance on page
        // 1.
        var document = await createAsync("CosignedDocument", [new { type = "Signer", step = 1, user = new { id = ana.Id, name = ana.Name, email = ana.EmailAddress },
            prePositionedMarks = new[] { new { type = "Signature", pageNumber = 1, topLeftX = 20, topLeftY = 20, width = 80, height = 40 } } }]);
        // Ana's certificate signature stops at the PKI SDK licence here: her action and mark as it leaves them.
        using (var scope = host.Services.CreateScope())
        {
            // Marks the mark as ready to be stamped and the flow action as completed. These are
            // the states the marks download depends on.
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            (await db.DocumentMarks.SingleAsync(m => m.DocumentId == document)).IsReadyToBeStamped = true;
            (await db.FlowActions.SingleAsync(f => f.DocumentId == document)).Status = ActionStatus.Completed;
            await db.SaveChangesAsync();
        }

        // The MarksInDocument type asks for the content with its marks drawn on it.
        var marked = new PdfReader(await admin.GetByteArrayAsync($"api/documents/{document}/content?type=MarksInDocument"));

        // The stamp and the signer's text, each drawn as a form on the page.
        var forms = marked.GetPageN(1).GetAsDict(PdfName.Resources).GetAsDict(PdfName.Xobject);
        Assert.Equal(2, forms?.Size);
        // Reads each form's content stream as Latin-1 and expects the signer's name in one of
        // them, which is the drawn text beside the stamp.
        Assert.Contains(forms.Keys.Cast<PdfName>(), name => Encoding.Latin1.GetString(PdfReader.GetStreamBytes((PrStream)PdfReader.GetPdfObject(forms.GetAsIndirectObject(name)))).Contains("Ana"));
    }
}
