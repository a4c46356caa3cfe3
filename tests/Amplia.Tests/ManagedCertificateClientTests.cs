/*
 * Drives the client's certificate-management and issue services through an HttpClient whose
 * handler is FakeAmplia, so every request is recorded and answered in memory with no network. Each
 * test sets FakeAmplia.Answer to map a request path, and the session it carried, to a status, a
 * model serialized as JSON and an optional new session value. The handler sends that value back in
 * the session headers. The assertions then read the recorded Requests to check the session,
 * method, path and body of each call. Tests also cover error mapping, local refusal of missing or
 * expired sessions, and sessions that survive serialisation.
 */
using System.Net;
using System.Text;
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Api.IssueProcedure;
using Melsano.Amplia.Api.Orders;
using Melsano.Amplia.Api.ManagedCertificates;
using Melsano.Amplia.Client;
using Melsano.Amplia.Client.CertificateManagement;
using Newtonsoft.Json;

namespace Amplia.Tests;

/// <summary>
/// 012's certificate-management client against a handler that answers like 044's
/// /api/managed-certificates endpoints: each step returns X-Session-State, which the next step
/// must send back.
/// </summary>
public class ManagedCertificateClientTests
{
    /// <summary>
    /// Records every request and answers it from Answer. Both members are public so each test can
    /// set the answer before the calls and read the log after them.
    /// </summary>
    private class FakeAmplia : HttpMessageHandler
    {
        /// <summary>
        /// One entry per request, in send order: the HTTP method, the path, the X-Session-State
        /// header (null when absent) and the body text (null when there is no content).
        /// </summary>
        public List<(string Method, string Path, string Session, string Body)> Requests = new();
        /// <summary>
        /// Must be set before the first call, or SendAsync invokes a null delegate. It takes the
        /// path and the received session. A null third item means no session headers go back.
        /// </summary>
        public Func<string, string, (HttpStatusCode, object, string)> Answer;

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
        {
            // Only the first value of the header is kept. A request without it is logged as null,
            // which is what the first step of a flow is expected to send.
            var session = request.Headers.TryGetValues("X-Session-State", out var v) ? v.First() : null;
            var body = request.Content != null ? await request.Content.ReadAsStringAsync(ct) : null;
            Requests.Add((request.Method.Method, request.RequestUri.AbsolutePath, session, body));
            // The answer is chosen after logging, so requests that get a 404 or an error answer
            // still appear in Requests.
            var (status, model, newSession) = Answer(request.RequestUri.AbsolutePath, session);
            var response = new HttpResponseMessage(status)
            {
                Content = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json")
            };
            // Session headers are added only when the answer names a new session. The same value
            // goes under both header names, whichever one the client reads, together with a fixed
            // expiry value.
            if (newSession != null)
            {
                response.Headers.Add("X-Session-State", newSession);
                response.Headers.Add("X-Issue-Session-State", newSession);
                response.Headers.Add("X-Session-Expires-In", "600000");
            }
            return response;
        }
    }

    /// <summary>
    /// Builds the service under test around the fake. The endpoint and key only ever reach the fake
    /// handler.
    /// </summary>
    private static IAmpliaCertificateManagementService client(FakeAmplia fake) =>
        AmpliaServicesFactory.GetCertificateManagementService(
            new AmpliaOptions { Endpoint = "https://amplia.test/", ApiKey = "app|key" }, new HttpClient(fake));

    [Fact]
    public async Task IssueCarriesTheSessionFromStepToStep()
    {
        var certId = Guid.NewGuid();
        var fake = new FakeAmplia();
        // Three steps, each keyed on its path: start returns session s1, key generation returns
        // s2, and completion returns no session. Any other path gets a 404 with a null body.
        fake.Answer = (path, session) => path switch
        {
            "/api/managed-certificates" => (HttpStatusCode.OK, new StartIssueManagedCertificateResponse { Success = true, SubjectDisplayName = "ANA" }, "s1"),
            "/api/v2/managed-certificates/key-generation" => (HttpStatusCode.OK, new GenerateManagedCertificateKeyResponse2 { GeneratedOtpClient = new GeneratedOtpClient { Id = Guid.NewGuid() } }, "s2"),
            "/api/v2/managed-certificates/completion" => (HttpStatusCode.OK, new CompleteIssueManagedCertificateResponse { Certificate = new ManagedCertificateModel { Id = certId, PinLockState = new AuthenticationLockStateModel { UnlocksIn = 60000 } } }, null),
            _ => (HttpStatusCode.NotFound, null, null)
        };
        var service = client(fake);

        // The same start.Session object is passed to both later calls, yet the recorded sessions
        // are null, s1, s2. So the client must update that object in place from each response's
        // header.
        var start = await service.StartIssueAsync("123", "secret");
        var key = await service.GenerateKey2Async(start.Session, "1234");
        var done = await service.CompleteIssue2Async(start.Session, key.GeneratedOtpClient.Id, "000000", PinOrPuk.FromPin("1234"));

        Assert.Equal("ANA", start.SubjectDisplayName);
        Assert.Equal(new string[] { null, "s1", "s2" }, fake.Requests.Select(r => r.Session));
        Assert.Equal(certId, done.Certificate.Id);
        // The fake gave only a positive UnlocksIn; the client turns it into an UnlocksOn later
        // than now.
        Assert.True(done.Certificate.PinLockState.UnlocksOn > DateTimeOffset.Now);
        // PinOrPuk.FromPin fills Pin and leaves Puk null, and both are serialized into the body,
        // so the null Puk appears explicitly.
        Assert.Contains("\"Pin\":\"1234\"", fake.Requests[2].Body);
        Assert.Contains("\"Puk\":null", fake.Requests[2].Body);
    }

    [Fact]
    public async Task OtpSignInGivesTheSessionUsedToSignHashes()
    {
        var fake = new FakeAmplia();
        // Only the otp-auth path returns a session ("op"). Every other path answers as a
        // hash-signing response with one signed hash.
        fake.Answer = (path, session) => path.EndsWith("/otp-auth")
            ? (HttpStatusCode.OK, new ManagedCertificateAuthenticationResponse { Success = true, SessionLifetime = TimeSpan.FromMinutes(5) }, "op")
            : (HttpStatusCode.OK, new UseManagedCertificateResponse { SignedHashes = new List<byte[]> { new byte[] { 1 } } }, null);
        var service = client(fake);

        var auth = await service.SignInOtp(Guid.NewGuid(), Guid.NewGuid(), "123456", PinOrPuk.FromPuk("99"));
        var signed = await service.SignHashesAsync(auth.Session, new List<DigestAlgorithmAndValueModel> { new() { Algorithm = DigestAlgorithms.SHA256, Value = new byte[32] } });

        // The second request is the hash signing, and it must carry the session the sign-in
        // received.
        Assert.Equal("op", fake.Requests[1].Session);
        Assert.Equal("/api/managed-certificates/hashes", fake.Requests[1].Path);
        Assert.Single(signed);
        // The session survives serialisation, as PSC keeps it between requests.
        Assert.Equal("op", ApiSession.Deserialize<ManagedCertificateSession>(auth.Session.Serialize()).State);
    }

    [Fact]
    public async Task FailedAuthenticationGivesNoSession()
    {
        var fake = new FakeAmplia();
        // Every path answers with a failed authentication and no session header, carrying a lock
        // state with two attempts remaining.
        fake.Answer = (path, session) => (HttpStatusCode.OK, new ManagedCertificateAuthenticationResponse
        {
            Success = false,
            Failure = ManagedCertificateAuthenticationFailures.WrongOtpValue,
            LockState = new AuthenticationLockStateModel { AttemptsRemaining = 2 }
        }, null);

        var auth = await client(fake).SignInOtp(Guid.NewGuid(), Guid.NewGuid(), "1", PinOrPuk.FromPin("1"));

        // A failed sign-in yields a null Session rather than an empty one, so callers must check
        // the result before using it.
        Assert.Null(auth.Session);
        Assert.Equal(ManagedCertificateAuthenticationFailures.CertificateInvalidated, auth.Failure);
        // The lock state from the response reaches the caller unchanged.
        Assert.Equal(2, auth.LockState.AttemptsRemaining);
    }

    [Fact]
    public async Task ApiErrorsBecomeAmpliaExceptionsWithTheirCode()
    {
        var fake = new FakeAmplia();
        // A 422 status with an ErrorModel body, which the client must turn into an AmpliaException
        // carrying the model's Code.
        fake.Answer = (path, session) => ((HttpStatusCode)422, new ErrorModel { Code = ErrorCodes.OtpClientNotFound, Message = "gone" }, null);

        var ex = await Assert.ThrowsAsync<AmpliaException>(() => client(fake).DeleteOtpClientsAsync(new[] { Guid.NewGuid() }));

        Assert.Equal(ErrorCodes.OtpClientNotFound, ex.Code);
        // Deleting OTP clients is sent as DELETE on the collection path, with no id in the path
        // itself.
        Assert.Equal("DELETE", fake.Requests[0].Method);
        Assert.Equal("/api/otp-clients", fake.Requests[0].Path);
    }

    [Fact]
    public async Task ASessionWithoutStateIsRefusedBeforeAnyCall()
    {
        var fake = new FakeAmplia();
        // A session with no State is refused with ArgumentException, and one whose ExpiresOn has
        // passed with InvalidOperationException. Both checks happen in the client, as the empty
        // request log afterwards shows.
        await Assert.ThrowsAsync<ArgumentException>(() => client(fake).SignHashesAsync(new ManagedCertificateSession(), new()));
        var expired = new ManagedCertificateSession { State = "x", ExpiresOn = DateTimeOffset.Now.AddSeconds(-1) };
        await Assert.ThrowsAsync<InvalidOperationException>(() => client(fake).CreateOtpClientAsync(expired));
        Assert.Empty(fake.Requests);
    }

    /// <summary>The end user's issue procedure (012's AmpliaService): a session saved with Serialize and restored
    /// keeps the confirmation mode its start reported, so completing it unconfirmed is still refused.</summary>
    [Fact]
    public async Task RestoredIssueSessionStillNeedsItsConfirmation()
    {
        var fake = new FakeAmplia();
        // Only the v4 start answers. A completion call would get a 404, but the test expects the
        // client to refuse before sending one.
        fake.Answer = (path, session) => path switch
        {
            "/api/v4/issue-procedure" => (HttpStatusCode.OK, new StartIssueProcedureResponse4
            {
                Success = true, ConfirmationMode = IssueProcedureConfirmationModes.Phone,
                Order = new OrderModel2 { Id = Guid.NewGuid(), Parameters = new PkiBrazilCertificateParameters { Name = "ANA" } },
            }, "s1"),
            _ => (HttpStatusCode.NotFound, null, null)
        };
        var amplia = AmpliaServicesFactory.GetService(new AmpliaOptions { Endpoint = "https://amplia.test/", ApiKey = "app|key" }, new HttpClient(fake));

        var started = await amplia.StartIssueProcedureAsync("secret");
        // Round-trips the session through its serialized form, so the checks below run on restored
        // state rather than on the object the start call returned.
        var restored = IssueSession.Deserialize(started.Serialize());

        Assert.Equal(IssueProcedureConfirmationModes.Phone, restored.ConfirmationMode);
        // Completing while the Phone confirmation is still pending throws
        // InvalidOperationException in the client. The next assert confirms that no completion
        // path was requested.
        await Assert.ThrowsAsync<InvalidOperationException>(() => amplia.CompleteIssueProcedureAsync(restored, "csr"));
        Assert.DoesNotContain(fake.Requests, r => r.Path.Contains("completion"));
    }
}
