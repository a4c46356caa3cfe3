/*
 * Drives the site through its client library instead of its controllers. Each test mints an admin
 * key for a new application of the base class's subscription. It then builds a separate service
 * container whose client is set up with the in-process server's address and that key, and sends
 * every HTTP call through the test server's handler. The tests allocate and find document keys,
 * create and read signature sessions, start a liveness session, and create an application whose
 * own key is then used. The last test checks how a server-side refusal reaches the caller as a
 * client exception.
 */
using System.Collections.Specialized;
using System.Security.Cryptography;
using Melsano.Spa.Engine.Authentication;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Client;
using Melsano.TelreTo.Site.Entities;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Http;
using Xunit;

namespace TelreTo.Tests;

/// <summary>
/// 010's client against the site served whole in process: an application of the subscription, an
/// admin there, calls it with its API key.
/// </summary>
public class ClientJobTests : TelreToHostTests
{
    /// <summary>
    /// The host takes these as command-line style arguments. Bio sessions are switched on so the
    /// liveness routes work. The face scan encryption key is a freshly generated RSA public key in
    /// PEM, with each newline replaced by a literal backslash-n so the whole key fits in one
    /// argument.
    /// </summary>
    protected override string[] Settings =>
    [
        "--General:BioSessionsEnabled=true", "--Bio:DefaultCanPerformBioSessions=true", "--Bio:BioSessionUrlExpiration=00:10:00", "--Bio:DefaultPlatformPreference=NoPreference",
        "--FaceTec:Endpoint=http://127.0.0.1:9/", "--FaceTec:DeviceKeyIdentifier=device-key",
        $"--FaceTec:PublicFaceScanEncryptionKey={RSA.Create(2048).ExportSubjectPublicKeyInfoPem().Replace("\n", "\\n")}",
    ];

    /// <summary>The application and its key as the engine makes them; the client's HTTP handler is the in-process server's.</summary>
    private Task<ITelreToService> clientAsync() => clientAsync<ITelreToService>();

    /// <summary>
    /// Generic, so the same wiring yields either the main service or the bio service. A null key
    /// makes a new admin key, while passing a key lets a test call the site as another application.
    /// </summary>
    private async Task<T> clientAsync<T>(string? apiKey = null) where T : notnull
    {
        apiKey ??= await newAdminKeyAsync();
        var server = host.GetTestServer();
        // The client's options are bound from the "TelreTo" section, so both values must sit under
        // that prefix.
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["TelreTo:Endpoint"] = server.BaseAddress.AbsoluteUri,
            ["TelreTo:ApiKey"] = apiKey,
        }).Build();
        var services = new ServiceCollection();
        services.AddTelreTo().Configure(configuration.GetSection("TelreTo"));
        // ConfigureAll applies to every named HttpClient the client registers. It swaps each
        // primary handler for the test server's handler, so requests reach the in-process site
        // without opening a socket.
        services.ConfigureAll<HttpClientFactoryOptions>(o => o.HttpMessageHandlerBuilderActions.Add(b => b.PrimaryHandler = server.CreateHandler()));
        return services.BuildServiceProvider().GetRequiredService<T>();
    }

    /// <summary>
    /// Saves an application with admin access to the subscription and a key whose hash comes from
    /// the site's own hasher. It returns the key in the structured form the client sends: the key
    /// id, the raw secret and a name.
    /// </summary>
    private async Task<string> newAdminKeyAsync()
    {
        var app = new Application { Id = Guid.NewGuid(), Name = "Client", SubscriptionId = subscription.Id };
        app.AppSubscriptions.Add(new SubscriptionAccess { SubscriptionId = subscription.Id, Roles = [Roles.Admin] });
        // The 16 random bytes are the secret and only their hash is stored, so the encoded string
        // returned below is the only copy of the raw secret.
        var subKey = RandomNumberGenerator.GetBytes(16);
        var hash = host.Services.GetRequiredService<IApiKeyHasher>().HashKey(subKey);
        var key = await addAsync(new ApplicationKey { Id = Guid.NewGuid(), Application = app, Hash = hash, Description = "tests", DateCreated = DateTimeOffset.Now, DateExpires = DateTimeOffset.Now.AddYears(1) });
        return new StructuredApiKey(key.Id, subKey, "Client").Encode();
    }

    [Fact]
    public async Task Client_allocates_a_document_key_and_finds_it()
    {
        var telreTo = await clientAsync();

        var key = await telreTo.AllocateDocumentKeyAsync(new NameValueCollection { ["order"] = "42" });
        // The lookup uses the lower-cased form of the formatted key, so the test also covers
        // case-insensitive matching.
        var found = await telreTo.FindDocumentKeyAsync(key.FormattedKey.ToLowerInvariant());

        Assert.True(found.Found);
        Assert.False(found.HasDocument);
        Assert.Equal("42", found.ProvisionalMetadata["order"]);
        // A random GUID was never allocated, so the client answers with Found false instead of
        // throwing.
        Assert.False((await telreTo.FindDocumentKeyAsync(Guid.NewGuid().ToString())).Found);
    }

    [Fact]
    public async Task Client_creates_a_signature_session_with_an_uploaded_document_and_reads_it_back()
    {
        var telreTo = await clientAsync();
        // The file travels as 8 bytes of text and is to be signed as CAdES.
        var document = new SignatureSessionDocumentToSign { File = FileReference.FromBytes("contract"u8.ToArray(), "contract.txt", "text/plain"), SignatureType = SignatureTypes.Cades };

        var created = await telreTo.CreateSignatureSessionAsync(new() { ReturnUrl = "https://app.example.com/done" }, documents: [document]);
        var session = await telreTo.GetSignatureSessionAsync(created.SessionId);

        Assert.Equal(created.SessionId, session.Id);
        Assert.Equal(SignatureSessionStatus.Pending, session.Status);
        Assert.StartsWith("https://telreto.example.com/", created.RedirectUrl);
        Assert.Single(session.Documents);
    }

    [Fact]
    public async Task Bio_client_starts_a_liveness_session_and_reads_its_status()
    {
        var bio = await clientAsync<IRestBioService>();

        var start = await bio.StartLivenessSessionAsync(new() { SubjectIdentifier = "52998224725", FaceCaptureProvider = FaceCaptureProviders.FaceTecLiveness3d, ReturnUrl = "https://app.example.com/back" });
        var status = await bio.GetLivenessSessionStatusAsync(start.SessionId);

        Assert.Equal(BioSessionTypes.Liveness, start.SessionType);
        // A session that has only just started has no outcome yet, so Success is null rather than
        // false.
        Assert.Null(status.Success);
    }
    [Fact]
    public async Task Client_creates_an_application_with_default_metadata_and_a_key_that_calls_the_site()
    {
        var telreTo = await clientAsync();

        // Creates a second application with only the credential-requester role and default
        // document metadata, and receives its key.
        var (app, key) = await telreTo.CreateApplicationAndKeyAsync("Backend", [Roles.CredentialRequester], new NameValueCollection { ["dept"] = "sales" });
        var metadata = await telreTo.GetApplicationDefaultDocumentMetadataAsync(app.Id);
        // A new client built with the returned key allocates a key with no metadata of its own.
        // This proves the key authenticates, and the next assertion shows that the application's
        // defaults were copied into the key.
        var allocated = await (await clientAsync<ITelreToService>(key)).AllocateDocumentKeyAsync();

        Assert.Equal("sales", metadata["dept"]);
        Assert.Equal("sales", (await telreTo.FindDocumentKeyAsync(allocated.FormattedKey)).ProvisionalMetadata["dept"]);
    }
    [Fact]
    public async Task Client_signature_preparation_goes_up_to_the_pki_sdk_which_refuses()
    {
        var telreTo = await clientAsync();
        using var rsa = RSA.Create(2048);
        // A self-signed certificate, valid from a day ago for a year, so the PKI SDK has no trust
        // anchor for it.
        var certificate = new System.Security.Cryptography.X509Certificates.CertificateRequest("CN=Ana", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1).CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));

        // the route's answer to the PKI SDK's refusal (its trust anchors) is the site's unexpected-error reply
        var refusal = await Assert.ThrowsAsync<Melsano.RestClient.RestErrorException>(() => telreTo.PrepareSignatureAsync(FileReference.FromBytes("contract"u8.ToArray(), "contract.txt", "text/plain"), CertificateReference.FromBytes(certificate.RawData)));

        // Non-success replies reach the caller as RestErrorException carrying the HTTP status,
        // here 500.
        Assert.Equal(System.Net.HttpStatusCode.InternalServerError, refusal.StatusCode);
    }
}
