/*
 * The first test calls the sessions controller directly. The second creates a session and
 * allocates a key through controllers, then acts as the signer over the test server's HTTP client,
 * so routing, authentication and serialization are all exercised. Its signer requests carry a
 * session token issued by the site's own token provider. Key validation is checked for an
 * allocated key, a well-formed but unallocated key and a malformed key.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.SignatureSessions;
using Melsano.TelreTo.Site.Controllers;
using System.Net;
using System.Net.Http.Json;
using Melsano.TelreTo.Api.DocumentKeys;
using Melsano.TelreTo.Site.Services;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TelreTo.Tests;

/// <summary>
/// Signature sessions: created for the subscription with a link carrying the session's token,
/// then listed and read as pending; its signer, holding only the session's token, validates
/// document keys, uploads a file and reads its options.
/// </summary>
public class SignatureSessionJobTests : TelreToHostTests
{
    [Fact]
    public async Task Created_session_is_pending_and_listed_with_its_signer_link()
    {
        using var scope = host.Services.CreateScope();
        var sessions = controller<SignatureSessionsController>(scope);

        var created = await sessions.Create(new CreateSignatureSessionRequest { ReturnUrl = "https://app.example.com/done" });
        var listed = Assert.Single((await sessions.List(new() { Limit = 10 })).Items);
        var session = await sessions.Get(created.SessionId);

        Assert.StartsWith("https://telreto.example.com/", created.RedirectUrl);
        Assert.Equal(created.SessionId, listed.Id);
        Assert.Equal(SignatureSessionStatus.Pending, session.Status);
        Assert.Equal(subscription.Id, session.SubscriptionId);
    }
    [Fact]
    public async Task Signer_with_the_session_token_validates_document_keys_and_uploads_a_file()
    {
        // Declared outside the scope so the values are still available after the scope is
        // disposed.
        Guid sessionId;
        string key;
        using (var scope = host.Services.CreateScope())
        {
            sessionId = (await controller<SignatureSessionsController>(scope).Create(new CreateSignatureSessionRequest { ReturnUrl = "https://app.example.com/done" })).SessionId;
            key = (await controller<DocumentKeysController>(scope).AllocateKey(new AllocateDocumentKeyRequest())).Key;
        }
        var signer = host.GetTestClient();
        // Sends the key as JSON to the validation route and parses the reply's "result" field into
        // the enum.
        async Task<DocumentKeyValidationResults> validateAsync(string k) =>
            Enum.Parse<DocumentKeyValidationResults>((string)JObject.Parse(await (await signer.PutAsJsonAsync("api/signature-sessions/key-validation", new { key = k })).Content.ReadAsStringAsync())["result"]!);

        // without the session's token the signer routes refuse
        Assert.Equal(HttpStatusCode.UnprocessableEntity, (await signer.PutAsJsonAsync("api/signature-sessions/key-validation", new { key })).StatusCode);
        // From here on, every request from this client carries the session's token.
        signer.DefaultRequestHeaders.Add("X-Signature-Session-Token", host.Services.GetRequiredService<SignatureSessionTokenProvider>().Issue(sessionId));
        // The form's name and content-type fields come with the 8-byte file part, and the upload's
        // reported length must match that size.
        var form = new MultipartFormDataContent { { new StringContent("contract.txt"), "name" }, { new StringContent("text/plain"), "contentType" }, { new ByteArrayContent("contract"u8.ToArray()), "file", "contract.txt" } };
        var uploaded = JObject.Parse(await (await signer.PostAsync("api/signature-sessions/upload", form)).Content.ReadAsStringAsync());

        Assert.Equal(DocumentKeyValidationResults.Ok, await validateAsync(key));
        var generator = host.Services.GetRequiredService<DocumentKeyGeneratorProvider>().GetGenerator(subscription);
        // Generates and formats a key in the subscription's own format that was never allocated,
        // so "not allocated" is told apart from "bad format".
        Assert.Equal(DocumentKeyValidationResults.KeyNotAllocated, await validateAsync(generator.Format(generator.Generate())));
        // "?" does not fit any key format, so it is rejected before any lookup.
        Assert.Equal(DocumentKeyValidationResults.InvalidKeyFormat, await validateAsync("?"));
        Assert.Equal(8L, (long)uploaded["length"]!);
        // the signer's options (the session's signatures still to sign)
        Assert.Equal(HttpStatusCode.OK, (await signer.GetAsync("api/signature-sessions/options")).StatusCode);
    }
}
