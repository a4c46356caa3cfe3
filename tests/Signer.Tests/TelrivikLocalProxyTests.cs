/*
 * Runs the Telrivik local proxy inside an in-process test host and plays the provider's side of a
 * signing. The proxy is registered through AddTelrivikLocalProxy with TelrivikDataProtector and an
 * in-memory storage. A session is started through ITelrivikClient, a token is obtained for its
 * code at /oauth/token, the session is read at /transactionInfo and finished at
 * /updateTransaction. xUnit builds a new host before each test and disposes it afterwards, while
 * the storage's static dictionary lives on across hosts.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using Melsano.Signer.Integrations.Telrivik.Abstractions;
using Melsano.Signer.Integrations.Telrivik.Abstractions.DTOs;
using Melsano.Signer.Integrations.Telrivik.LocalProxy;
using Melsano.Signer.Integrations.Telrivik.LocalProxy.Infrastructure;
using Melsano.Signer.Site.Services.Integrations.Telrivik;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Signer.Tests;

/// <summary>
/// The Telrivik local proxy (021) as the site joins it: AddTelrivikLocalProxy with the site's
/// TelrivikDataProtector and a storage, and the provider's three callbacks over HTTP.
/// </summary>
public class TelrivikLocalProxyTests : IAsyncLifetime
{
    // Stands in for the site's TelrivikDataStorage (blob folder Telrivik), whose blob storage is not in the build yet.
    public class MemoryStorage : ITelrivikDataStorage
    {
        /// <summary>
        /// The dictionary is static, so every instance the container creates, and SiteSigningTests,
        /// which registers this type too, share one store. Access is locked because requests may
        /// run at the same time.
        /// </summary>
        public static readonly Dictionary<string, byte[]> Items = new();
        public Task StoreAsync(string id, byte[] data) { lock (Items) Items[id] = data; return Task.CompletedTask; }
        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for an id that was never stored.
        /// </summary>
        public Task<byte[]> GetAsync(string id) { lock (Items) return Task.FromResult(Items[id]); }
    }

    private WebApplication app;
    private HttpClient http;

    public async Task InitializeAsync()
    {
        // UseTestServer keeps the host in memory, and GetTestClient then sends requests straight
        // to it without a network port.
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseTestServer();
        // These are the settings the proxy section reads. tokenAsync authenticates with the same
        // client id and secret.
        builder.Configuration.AddInMemoryCollection(new Dictionary<string, string>
        {
            ["Telrivik:TelrivikServerBaseUrl"] = "http://localhost/telrivik",
            ["Telrivik:TelrivikServerApiKey"] = "api-key",
            ["Telrivik:TelrivikServerClientId"] = "client",
            ["Telrivik:TelrivikServerClientSecret"] = "secret",
        });
        builder.Services.AddDataProtection().UseEphemeralDataProtectionProvider();
        builder.Services.AddControllers().AddNewtonsoftJson();
        builder.Services.AddTelrivikLocalProxy<TelrivikDataProtector, MemoryStorage>(builder.Configuration.GetSection("Telrivik"));
        app = builder.Build();
        app.MapControllers();
        await app.StartAsync();
        http = app.GetTestClient();
    }

    public async Task DisposeAsync() => await app.DisposeAsync();

    /// <summary>
    /// Each call starts a new session for one document whose bytes are 1, 2, 3, using a client
    /// resolved in a fresh scope of the running host.
    /// </summary>
    private async Task<TelrivikSession> startSessionAsync()
    {
        using var scope = app.Services.CreateScope();
        var client = scope.ServiceProvider.GetRequiredService<ITelrivikClient>();
        return await client.StartSessionAsync(new TelrivikSessionData
        {
            Cpf = "12345678909",
            Name = "Signer",
            RedirectOnSuccessUrl = "http://localhost/done",
            RedirectOnErrorUrl = "http://localhost/error",
            Documents = [new TelrivikDocumentData { Id = "doc1", FileName = "a.pdf", Description = "A", File = TelrivikFile.FromBytes([1, 2, 3]) }],
        });
    }

    /// <summary>
    /// Posts the form the provider sends to get a token for a session code. The secret defaults to
    /// the configured one, so a wrong value can be passed to test the refusal.
    /// </summary>
    private async Task<HttpResponseMessage> tokenAsync(string code, string secret = "secret") =>
        await http.PostAsync("/oauth/token", new FormUrlEncodedContent(new Dictionary<string, string>
        { ["client_id"] = "client", ["client_secret"] = secret, ["code"] = code }));

    /// <summary>
    /// Sends a JSON body with the token as a Bearer header, the way the provider calls the two
    /// transaction routes.
    /// </summary>
    private async Task<HttpResponseMessage> postJsonAsync(string path, string token, object body)
    {
        var request = new HttpRequestMessage(HttpMethod.Post, path)
        { Content = new StringContent(JObject.FromObject(body).ToString(), Encoding.UTF8, "application/json") };
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return await http.SendAsync(request);
    }

    /// <summary>
    /// Parses the body without checking the status code. Tests that expect an error look at the raw
    /// response instead.
    /// </summary>
    private static async Task<JObject> readAsync(HttpResponseMessage r) => JObject.Parse(await r.Content.ReadAsStringAsync());

    [Fact]
    public async Task ProviderSignsThroughTheCallbacks()
    {
        var session = await startSessionAsync();
        // The session URI carries its code and the configured API key in the query.
        Assert.Contains("code=" + session.Code, session.Uri.Query);
        Assert.Contains("key=api-key", session.Uri.Query);

        var token = (string)(await readAsync(await tokenAsync(session.Code)))["access_token"];
        var info = await readAsync(await postJsonAsync("/transactionInfo", token, new { code = session.Code }));
        Assert.Equal("12345678909", (string)info["cpf"]);
        // Document bytes come back base64-encoded, so 1, 2, 3 reads as AQID.
        Assert.Equal(Convert.ToBase64String(new byte[] { 1, 2, 3 }), (string)info["documents"][0]["data"]);

        // Status 200 with one signed document, tied to doc1 by ref_id, completes the transaction
        // successfully.
        var update = await postJsonAsync("/updateTransaction", token, new
        {
            code = session.Code, status = 200,
            signed_documents = new[] { new { ref_id = "doc1", data = Convert.ToBase64String(new byte[] { 9, 9 }) } },
        });
        Assert.Equal(HttpStatusCode.OK, update.StatusCode);
        // The outcome is written into the redirect URL as the text of a bool, True or False.
        Assert.Contains("success=True", (string)(await readAsync(update))["redirect_url"]);

        using var scope = app.Services.CreateScope();
        var data = await scope.ServiceProvider.GetRequiredService<ITelrivikClient>().GetSessionDataAsync(session.Code);
        // The bytes the provider posted are returned by GetSessionDataAsync as the document's
        // signed file.
        Assert.Equal(new byte[] { 9, 9 }, data.Documents[0].SignedFile.Content);
    }

    [Fact]
    public async Task WrongClientSecretGetsNoToken()
    {
        var session = await startSessionAsync();
        // Only the secret differs from the good call, so the 401 comes from the secret check.
        Assert.Equal(HttpStatusCode.Unauthorized, (await tokenAsync(session.Code, "wrong")).StatusCode);
    }

    [Fact]
    public async Task TokenOfOneSessionCannotReadAnother()
    {
        var first = await startSessionAsync();
        var second = await startSessionAsync();
        var token = (string)(await readAsync(await tokenAsync(first.Code)))["access_token"];
        // A token is bound to the code it was issued for. Using it with another session's code is
        // refused with 401.
        Assert.Equal(HttpStatusCode.Unauthorized, (await postJsonAsync("/transactionInfo", token, new { code = second.Code })).StatusCode);
    }

    [Fact]
    public async Task FailedTransactionRedirectsToErrorAndKeepsDocumentsUnsigned()
    {
        var session = await startSessionAsync();
        var token = (string)(await readAsync(await tokenAsync(session.Code)))["access_token"];
        // Status 500 with no signed documents takes the failure path.
        var update = await postJsonAsync("/updateTransaction", token, new { code = session.Code, status = 500, description = "failed", signed_documents = Array.Empty<object>() });
        var redirect = (string)(await readAsync(update))["redirect_url"];
        // On failure the redirect goes to the session's error URL, with success=False in it.
        Assert.StartsWith("http://localhost/error", redirect);
        Assert.Contains("success=False", redirect);

        using var scope = app.Services.CreateScope();
        var data = await scope.ServiceProvider.GetRequiredService<ITelrivikClient>().GetSessionDataAsync(session.Code);
        // A failed transaction leaves the document without a signed file.
        Assert.False(data.Documents[0].IsSigned());
    }
}
