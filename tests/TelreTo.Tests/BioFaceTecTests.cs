/*
 * Drives bio sessions end to end inside the host of TelreToHostTests, with FaceTecV10Server
 * answering the site's calls to the face-scan server. A test first starts a session through
 * BioSessionsController. It then turns the session URL's ticket into a device client that holds
 * the session state header. Next it posts SDK request blobs built by scanAsync or idScanAsync.
 * Outcomes are read back through the status calls, other controllers or the database. Equal byte
 * arrays are treated as the same face and fresh random bytes as another face.
 */
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Bio;
using Melsano.TelreTo.Api.Bio.Faces;
using Melsano.TelreTo.Api.Bio.Sessions;
using Melsano.TelreTo.Site.Controllers;
using Hangfire;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Microsoft.AspNetCore.Identity;
using Melsano.TelreTo.Site.Jobs;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.TestHost;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Linq;
using StandIns;
using Xunit;

namespace TelreTo.Tests;

/// <summary>
/// FaceTec 3D sessions as the device SDK drives them: the bio session's connection ticket is
/// exchanged for the session state, and the SDK's launches and request blobs go through the site's
/// /api/bio/facetec routes to the FaceTec server (stubs/FaceTec); the identification API finds a subject
/// enrolled so from a photo of the face.
/// </summary>
public class BioFaceTecTests : TelreToHostTests
{
    /// <summary>
    /// Created in a field initialiser, which runs before the base constructor, so Settings can read
    /// its Url whenever the host is built.
    /// </summary>
    private readonly FaceTecV10Server faceTec = new();

    /// <summary>
    /// Turns on bio sessions with ten-minute expirations, no platform preference, Cpf as the only
    /// identifier format, and identification enabled for subscriptions. Also passes the face-scan
    /// server's endpoint, a device key and a fresh RSA public key, with the PEM's newlines written
    /// as \n inside the single argument.
    /// </summary>
    protected override string[] Settings =>
    [
        "--General:BioSessionsEnabled=true", "--Bio:BioSessionUrlExpiration=00:10:00", "--Bio:BioApiSessionExpiration=00:10:00", "--Bio:BioResultApiSessionExpiration=00:10:00", "--Bio:DefaultPlatformPreference=NoPreference", "--Bio:DefaultAllowedSubjectIdentifierFormats:0=Cpf",
        $"--FaceTec:Endpoint={faceTec.Url}",
        "--FaceTec:DeviceKeyIdentifier=device-key", "--Bio:Identification:Enabled=true", "--Bio:Identification:DefaultEnabledOnSubscriptions=true",
        $"--FaceTec:PublicFaceScanEncryptionKey={RSA.Create(2048).ExportSubjectPublicKeyInfoPem().Replace("\n", "\\n")}",
        // the manual validation queue, for the subscriptions that enable it; the root user's login
        "--Bio:ManualValidation:Enabled=true", "--General:RootAuthenticationEnabled=true", $"--General:RootPasswordHash={new PasswordHasher<User>().HashPassword(new User(), "root-secret")}",
    ];

    /// <summary>
    /// Static, so every test uses the same bytes as the one subject's face.
    /// </summary>
    private static readonly byte[] anaFace = RandomNumberGenerator.GetBytes(256);

    [Fact]
    public async Task Liveness_check_proves_a_scan_with_its_audit_trail_and_not_one_without()
    {
        var start = await sessionsAsync(c => c.StartLivenessSession(new StartLivenessSessionRequest { SubjectIdentifier = "52998224725", FaceCaptureProvider = FaceCaptureProviders.FaceTecLiveness3d }));
        var sdk = await connectAsync(start.SessionUrl);
        // the SDK's startup round trip registers no attempt
        var startup = await readAsync(await sdk.GetAsync("api/bio/facetec/startup-action"));
        await readAsync(await sdk.PostAsJsonAsync("api/bio/facetec", new { requestBlob = Encoding.UTF8.GetBytes("{}"), launchInfoId = (Guid)startup["launchInfoId"] }));

        // A scan with no audit trail image does not complete liveness but still counts as an
        // attempt. With the scan that passes, the count reaches 2.
        var refused = await scanAsync(sdk, anaFace, auditTrail: false);
        Assert.False((bool)refused["livenessComplete"]);
        var proven = await scanAsync(sdk, anaFace);
        Assert.True((bool)proven["livenessComplete"]);

        var status = await sessionsAsync(c => c.GetLivenessStatus(start.SessionId));
        Assert.True(status.FaceLivenessStatus.Success);
        Assert.Equal(2, status.FaceLivenessStatus.AttemptCount);
    }

    [Fact]
    public async Task Enrolled_subject_is_authenticated_by_a_3d_match_of_the_same_face_and_not_of_another()
    {
        var enrollment = await sessionsAsync(c => c.StartEnrollmentSession(new StartBioEnrollmentSessionRequest { SubjectIdentifier = "52998224725", FaceCaptureProvider = FaceCaptureProviders.FaceTecLiveness3d }));
        var sdk = await connectAsync(enrollment.SessionUrl);
        // The enrollment scan must complete liveness. The connection is then ended before the
        // enrollment status is read, and Failure is shown if that status is not a success.
        Assert.True((bool)(await scanAsync(sdk, anaFace))["livenessComplete"]);
        await readAsync(await sdk.PostAsJsonAsync("api/bio/sessions/connection/ending", new { }));
        var enrolled = await sessionsAsync(c => c.GetEnrollmentStatus(enrollment.SessionId));
        Assert.True(enrolled.Success, enrolled.Failure?.ToString());

        // the same face matches the enrolled FaceMap; another face does not
        foreach (var (face, matched) in new[] { (anaFace, true), (RandomNumberGenerator.GetBytes(256), false) })
        {
            var authentication = await sessionsAsync(c => c.StartAuthenticationSession(new StartBioAuthenticationSessionRequest { Subject = new BioSubjectReference { Identifier = "52998224725" }, FaceCaptureProvider = FaceCaptureProviders.FaceTecLiveness3d }));
            // Every round starts a new authentication session and a new device connection, so the
            // two faces do not share state.
            var device = await connectAsync(authentication.SessionUrl);
            // A single scan is expected to end the session for both the matching face and the
            // other face.
            Assert.True((bool)(await scanAsync(device, face))["sessionEnded"]);
            await readAsync(await device.PostAsJsonAsync("api/bio/sessions/connection/ending", new { }));
            var status = await sessionsAsync(c => c.GetAuthenticationStatus(authentication.SessionId));
            Assert.Equal(matched, status.Success);
            if (!matched)
                Assert.Equal(BioAuthenticationFailures.FaceNotMatching, status.Failure);
        }
    }

    /// <summary>
    /// Where the subscription has manual validation, an authentication whose face does not match waits
    /// for the analysts (the root user over HTTP, Ana a root Manager): two approvals end it in success,
    /// two rejections as not matching, when the waiting device polls.
    /// </summary>
    [Fact]
    public async Task Authentication_of_another_face_waits_for_the_manual_validation_and_ends_with_its_verdict()
    {
        // Manual validation is switched on for this subscription directly in the database, without
        // going through the API.
        await dbAsync(db => db.Subscriptions.Where(s => s.Id == subscription.Id).ExecuteUpdateAsync(s => s.SetProperty(x => x.BioManualValidationsEnabled, true)));
        var enrollment = await sessionsAsync(c => c.StartEnrollmentSession(new StartBioEnrollmentSessionRequest { SubjectIdentifier = "52998224725", FaceCaptureProvider = FaceCaptureProviders.FaceTecLiveness3d }));
        var sdk = await connectAsync(enrollment.SessionUrl);
        await scanAsync(sdk, anaFace);
        await readAsync(await sdk.PostAsJsonAsync("api/bio/sessions/connection/ending", new { }));
        var root = host.GetTestClient();
        // The root user logs in over HTTP and sends the returned token in a RootToken
        // authorization header. Each analyst also sends its own validation window id.
        var login = await readAsync(await root.PostAsJsonAsync("api/root-auth", new { rootPassword = "root-secret" }));
        root.DefaultRequestHeaders.Add("Authorization", $"RootToken {login["rootToken"]}");
        root.DefaultRequestHeaders.Add("X-Bio-Manual-Validation-Window", Guid.NewGuid().ToString());
        var anaWindow = Guid.NewGuid().ToString();

        // Each round puts one verdict through two analysts: approval should end in success,
        // rejection in FaceNotMatching.
        foreach (var (verdict, success) in new[] { (BioManualValidationAnalysisOutcomes.Approved, true), (BioManualValidationAnalysisOutcomes.Rejected, false) })
        {
            var authentication = await sessionsAsync(c => c.StartAuthenticationSession(new StartBioAuthenticationSessionRequest { Subject = new BioSubjectReference { Identifier = "52998224725" }, FaceCaptureProvider = FaceCaptureProviders.FaceTecLiveness3d }));
            var device = await connectAsync(authentication.SessionUrl);
            // A different face completes liveness, but the session stays open while it waits for
            // the analysts.
            var scan = await scanAsync(device, RandomNumberGenerator.GetBytes(256));
            Assert.True((bool)scan["livenessComplete"]);
            Assert.False((bool)scan["sessionEnded"]);

            // The root analyst goes online, takes the next analysis and registers the verdict.
            // After that one verdict the device's poll still gets no complete ticket.
            Assert.True((await root.PutAsJsonAsync("api/bio/manual-validations/analyst/status", new { status = "Online" })).IsSuccessStatusCode);
            var item = await readAsync(await root.PostAsync("api/bio/manual-validations/analyses", null));
            Assert.True((await root.PostAsJsonAsync($"api/bio/manual-validations/analyses/{item["analysisId"]}/verdict", new { verdict = verdict.ToString() })).IsSuccessStatusCode);
            Assert.Null((string?)(await readAsync(await device.PostAsJsonAsync("api/bio/sessions/connection/status", new { })))["completeTicket"]);

            using (var scope = host.Services.CreateScope())
            {
                // The second analyst has the root Manager role and a separate window id. It must
                // be given the same validation, checked by its id, and it registers the same
                // verdict.
                var analyst = controller<BioManualValidationsController>(scope, role: null, rootRole: RootRoles.Manager);
                analyst.Request.Headers["X-Bio-Manual-Validation-Window"] = anaWindow;
                await analyst.SetAnalystStatus(new() { Status = BioManualValidationAnalystStatuses.Online });
                var taken = (await analyst.TakeNext()).Value!;
                Assert.Equal((Guid)item["validationId"], taken.ValidationId);
                await analyst.RegisterVerdict(taken.AnalysisId, new() { Verdict = verdict });
            }

            // After the second verdict the device's poll returns the complete ticket, and the
            // session status carries the outcome.
            var ended = await readAsync(await device.PostAsJsonAsync("api/bio/sessions/connection/status", new { }));
            Assert.NotNull((string?)ended["completeTicket"]);
            var status = await sessionsAsync(c => c.GetAuthenticationStatus(authentication.SessionId));
            Assert.Equal(success, status.Success);
            if (!success)
                Assert.Equal(BioAuthenticationFailures.FaceNotMatching, status.Failure);
        }
    }

    [Fact]
    public async Task Identification_finds_the_enrolled_subject_by_face()
    {
        var enrollment = await sessionsAsync(c => c.StartEnrollmentSession(new StartBioEnrollmentSessionRequest { SubjectIdentifier = "52998224725", FaceCaptureProvider = FaceCaptureProviders.FaceTecLiveness3d }));
        var sdk = await connectAsync(enrollment.SessionUrl);
        await scanAsync(sdk, anaFace);
        await readAsync(await sdk.PostAsJsonAsync("api/bio/sessions/connection/ending", new { }));

        // The identification session names no subject, so the face alone must find the enrolled
        // Cpf.
        var identification = await sessionsAsync(c => c.StartIdentificationSession(new StartBioIdentificationSessionRequest { FaceCaptureProvider = FaceCaptureProviders.FaceTecLiveness3d }));
        var device = await connectAsync(identification.SessionUrl);
        await scanAsync(device, anaFace);
        // The ended connection's response carries the ticket used below to complete the
        // identification.
        var ended = await readAsync(await device.PostAsJsonAsync("api/bio/sessions/connection/ending", new { }));
        var status = await sessionsAsync(c => c.GetIdentificationStatus(identification.SessionId));
        Assert.True(status.Success, status.Failure?.ToString());
        Assert.Equal("52998224725", status.IdentifiedSubjectIdentifier);
        // the caller completes it with the ticket the ended connection hands over (a subject read, which bio session roles hold)
        var completed = await sessionsAsync(c => c.CompleteIdentification(new CompleteBioSessionRequest { Ticket = (string)ended["completeTicket"] }));
        Assert.Equal(status.IdentifiedSubjectId, completed.IdentifiedSubjectId);
    }

    [Fact]
    public async Task Identification_api_finds_the_enrolled_subject_by_a_photo_of_the_face()
    {
        var enrollment = await sessionsAsync(c => c.StartEnrollmentSession(new StartBioEnrollmentSessionRequest { SubjectIdentifier = "52998224725", FaceCaptureProvider = FaceCaptureProviders.FaceTecLiveness3d }));
        var sdk = await connectAsync(enrollment.SessionUrl);
        var photo = RandomNumberGenerator.GetBytes(64);
        // The enrollment scan's audit trail image is the same photo later sent to Identify, so the
        // API can match it to the enrolled subject.
        await scanAsync(sdk, anaFace, auditTrailImage: photo);
        await readAsync(await sdk.PostAsJsonAsync("api/bio/sessions/connection/ending", new { }));

        using var scope = host.Services.CreateScope();
        var found = await controller<BioIdentificationsController>(scope).Identify(new() { FaceImage = new() { Content = photo, ContentType = "image/jpeg" } });

        Assert.Equal("52998224725", found.Response.Result.IdentifiedSubjectIdentifier);
    }

    [Fact]
    public async Task Face_matching_matches_the_enrolled_face_and_fails_an_image_without_a_known_face()
    {
        var enrollment = await sessionsAsync(c => c.StartEnrollmentSession(new StartBioEnrollmentSessionRequest { SubjectIdentifier = "52998224725", FaceCaptureProvider = FaceCaptureProviders.FaceTecLiveness3d }));
        var sdk = await connectAsync(enrollment.SessionUrl);
        await scanAsync(sdk, anaFace);
        await readAsync(await sdk.PostAsJsonAsync("api/bio/sessions/connection/ending", new { }));
        // A reference by subject identifier points to the enrolled face of that subject.
        var ana = new FaceImageReference { Subject = new BioSubjectReference { Identifier = "52998224725" } };

        // Comparing the subject's face with itself gives no failure and a similarity above 0.9. A
        // random image with no known face gives a failure.
        var same = await facesAsync(new FaceMatchingRequest { Face1 = ana, Face2 = ana });
        var unknown = await facesAsync(new FaceMatchingRequest { Face1 = ana, Face2 = new() { File = new() { Content = RandomNumberGenerator.GetBytes(64), ContentType = "image/jpeg" } } });

        Assert.Null(same.Failure);
        Assert.True(same.Result.Similarity > 0.9);
        Assert.NotNull(unknown.Failure);
    }

    [Fact]
    public async Task Quality_check_job_records_the_self_match_level_of_an_enrolled_face()
    {
        var enrollment = await sessionsAsync(c => c.StartEnrollmentSession(new StartBioEnrollmentSessionRequest { SubjectIdentifier = "52998224725", FaceCaptureProvider = FaceCaptureProviders.FaceTecLiveness3d }));
        var sdk = await connectAsync(enrollment.SessionUrl);
        await scanAsync(sdk, anaFace);
        await readAsync(await sdk.PostAsJsonAsync("api/bio/sessions/connection/ending", new { }));
        // Right after enrollment SelfMatchLevel is still empty, so any value after the job ran was
        // written by the job.
        Assert.Null((await dbAsync(db => db.BioSubjectFaceImages.SingleAsync())).SelfMatchLevel);

        using var scope = host.Services.CreateScope();
        // The subscription id is set in the job's setting on the options value of this scope,
        // before the job is built from the same scope.
        scope.ServiceProvider.GetRequiredService<IOptions<BioConfig>>().Value.BioSubjectImageQualityCheckJobSubscriptions = subscription.Id.ToString();
        await ActivatorUtilities.CreateInstance<BioSubjectImageQualityCheckJob>(scope.ServiceProvider).RunAsync(JobCancellationToken.Null);

        Assert.True((await dbAsync(db => db.BioSubjectFaceImages.SingleAsync())).SelfMatchLevel > 0);
    }

    private async Task<FaceMatchingResponse> facesAsync(FaceMatchingRequest request)
    {
        using var scope = host.Services.CreateScope();
        controller<BioSessionsController>(scope); // the request's subscription and agent (the faces controller is no ControllerBase)
        // ActivatorUtilities builds BioFacesController from the scope whose request state
        // controller<> set up on the line above.
        return await ActivatorUtilities.CreateInstance<BioFacesController>(scope.ServiceProvider).ProcessFaceMatchingRequest(request);
    }

    [Fact]
    public async Task Enrollment_id_scan_after_liveness_completes_when_the_document_face_matches_the_captured_one()
    {
        // CaptureIdentificationDocument asks for an ID scan after the liveness scan.
        var start = await sessionsAsync(c => c.StartEnrollmentSession(new StartBioEnrollmentSessionRequest { SubjectIdentifier = "52998224725", FaceCaptureProvider = FaceCaptureProviders.FaceTecLiveness3d, CaptureIdentificationDocument = true }));
        var sdk = await connectAsync(start.SessionUrl);
        Assert.True((bool)(await scanAsync(sdk, anaFace))["livenessComplete"]);

        // A document face other than the captured one leaves the ID scan incomplete. The same
        // bytes as anaFace complete it, and the status records the matched face.
        Assert.False((bool)(await idScanAsync(sdk, RandomNumberGenerator.GetBytes(256)))["idScanComplete"]);
        Assert.True((bool)(await idScanAsync(sdk, anaFace))["idScanComplete"]);
        var status = await sessionsAsync(c => c.GetEnrollmentStatus(start.SessionId));
        Assert.True(status.IdCaptureStatus.Success);
        Assert.True(status.IdCaptureStatus.MatchedFace);

        // the enrolled subject's document is read with its images by a bio session reader
        await readAsync(await sdk.PostAsJsonAsync("api/bio/sessions/connection/ending", new { }));
        // SingleAsync also checks that exactly one identification document was stored.
        var documentId = await dbAsync(db => db.BioIdentificationDocuments.Select(d => d.Id).SingleAsync());
        using var scope = host.Services.CreateScope();
        var document = await controller<BioIdentificationDocumentsController>(scope).GetIdentificationDocumentByDocumentId(documentId);
        Assert.NotNull(document.FrontImage);
        Assert.True(document.MatchedSubjectFace);
    }

    /// <summary>One launch of the SDK's ID scan action: the document's front, with the face printed on it.</summary>
    private static async Task<JObject> idScanAsync(HttpClient sdk, byte[] documentFace)
    {
        // Every launch gets its own launchInfoId, and the blob post must quote it.
        var launch = await readAsync(await sdk.GetAsync("api/bio/facetec/next-id-scan-action"));
        // Byte arrays are written as base64 strings in the JSON blob, and the blob travels as the
        // UTF-8 bytes of its text.
        var blob = new JObject
        {
            ["idScan"] = new JObject { ["frontImage"] = RandomNumberGenerator.GetBytes(64), ["documentFace"] = documentFace, ["documentData"] = "{}", ["ocrTemplateMatched"] = true },
            ["sessionMetadata"] = new JObject { ["installationID"] = "install-1", ["appID"] = "app", ["platformType"] = "web", ["deviceSDKVersion"] = "10" },
        };
        return await readAsync(await sdk.PostAsJsonAsync("api/bio/facetec", new { requestBlob = Encoding.UTF8.GetBytes(blob.ToString()), launchInfoId = (Guid)launch["launchInfoId"] }));
    }

    /// <summary>
    /// Runs one controller call in its own DI scope, which is disposed once the call has finished.
    /// </summary>
    private async Task<T> sessionsAsync<T>(Func<BioSessionsController, Task<T>> call)
    {
        using var scope = host.Services.CreateScope();
        return await call(controller<BioSessionsController>(scope));
    }

    private async Task<HttpClient> connectAsync(string sessionUrl)
    {
        // A new client per connection keeps each device's session state header separate.
        var client = ((TestServer)host.Services.GetRequiredService<IServer>()).CreateClient();
        // The connection ticket is the t query parameter of the session URL.
        var ticket = HttpUtility.ParseQueryString(new Uri(sessionUrl).Query)["t"];
        var connection = await readAsync(await client.PostAsJsonAsync("api/bio/sessions/connection/initialization", new { ticket, platform = BioSessionPlatforms.Web }));
        // The session state returned by initialisation is sent as a default header with every
        // later SDK request from this client.
        client.DefaultRequestHeaders.Add("X-Bio-Api-Session-State", (string)connection["sessionState"]);
        return client;
    }

    /// <summary>One launch of the SDK's 3D liveness action and the face scan it sends.</summary>
    private static async Task<JObject> scanAsync(HttpClient sdk, byte[] face, bool auditTrail = true, byte[]? auditTrailImage = null)
    {
        // With auditTrail false the audit trail image is sent as null; otherwise the given image
        // is sent, or 64 random bytes if none was given.
        var launch = await readAsync(await sdk.GetAsync("api/bio/facetec/next-liveness3d-action"));
        var blob = new JObject
        {
            ["faceScan"] = face,
            ["auditTrailImage"] = auditTrail ? auditTrailImage ?? RandomNumberGenerator.GetBytes(64) : null,
            ["sessionMetadata"] = new JObject { ["installationID"] = "install-1", ["appID"] = "app", ["platformType"] = "web", ["deviceSDKVersion"] = "10" },
        };
        return await readAsync(await sdk.PostAsJsonAsync("api/bio/facetec", new { requestBlob = Encoding.UTF8.GetBytes(blob.ToString()), launchInfoId = (Guid)launch["launchInfoId"] }));
    }

    private static async Task<JObject> readAsync(HttpResponseMessage response)
    {
        var body = await response.Content.ReadAsStringAsync();
        // A failing status stops the test with the response body as the message, before any
        // attempt to parse it.
        Assert.True(response.IsSuccessStatusCode, body);
        return JObject.Parse(body);
    }
}
