/*
 * Drives SignerClient over an HttpClient whose Handler keeps the last request and returns whatever
 * the supplied function builds. The first test checks the import endpoint's full URL, the API key
 * header, and how the documents not imported are read back. The second checks that a 422 answer
 * with a JSON error body becomes SignerApiException, with its code mapped onto ErrorCodes and its
 * message kept.
 */
using System.Net;
using System.Text;
using Melsano.RestClient;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Client;
using Xunit;

namespace Signer.Tests;

/// <summary>
/// The Signer client (082) as the site's notarize job uses it against a remote instance.
/// </summary>
public class SignerClientTests
{
    private class Handler(Func<HttpRequestMessage, HttpResponseMessage> answer) : HttpMessageHandler
    {
        /// <summary>
        /// Overwritten on every send, so it only shows the most recent request.
        /// </summary>
        public HttpRequestMessage Last;
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
        {
            Last = request;
            return Task.FromResult(answer(request));
        }
    }

    private static HttpResponseMessage json(HttpStatusCode status, string body) =>
        new(status) { Content = new StringContent(body, Encoding.UTF8, "application/json") };

    [Fact]
    public async Task ImportsDocumentsWithTheApplicationKey()
    {
        var handler = new Handler(_ => json(HttpStatusCode.OK,
            "{\"documents\":[],\"documentsNotImported\":[{\"sourceDocumentId\":\"d1\",\"error\":\"bad\"}]}"));
        // The base address ends in a slash, so the relative path api/documents/import resolves
        // under it, as the assertion on the full URL shows.
        var client = new SignerClient(new HttpClient(handler) { BaseAddress = new Uri("http://notary.test/") }, "app-key", AuthTokenTypes.ApiKey);

        var response = await client.ImportDocumentsAsync(new ImportDocumentBatchRequest { DocumentsImportList = [new ImportDocumentRequest { SourceDocumentId = "d1" }] });

        Assert.Equal("http://notary.test/api/documents/import", handler.Last.RequestUri.ToString());
        // With AuthTokenTypes.ApiKey the key travels in an X-Api-Key header as exactly one value;
        // Single throws if there are zero or several values.
        Assert.Equal("app-key", handler.Last.Headers.GetValues("X-Api-Key").Single());
        Assert.Equal("bad", response.DocumentsNotImported.Single().Error);
    }

    [Fact]
    public async Task ApiErrorBecomesSignerApiException()
    {
        // Every request gets the same 422 answer, whatever its path.
        var handler = new Handler(_ => json(HttpStatusCode.UnprocessableEntity, "{\"code\":\"DocumentNotFound\",\"message\":\"not here\"}"));
        var client = new SignerClient(new HttpClient(handler) { BaseAddress = new Uri("http://notary.test/") }, "app-key", AuthTokenTypes.ApiKey);

        var e = await Assert.ThrowsAsync<SignerApiException>(() => client.ValidateDocumentAsync("KEY1"));

        // The code string DocumentNotFound in the body is parsed into the matching ErrorCodes
        // member.
        Assert.Equal(ErrorCodes.DocumentNotFound, e.Code);
        Assert.Equal("not here", e.ErrorMessage);
        // Validating document KEY1 reads its signatures under the keys path.
        Assert.Equal("/api/documents/keys/KEY1/signatures", handler.Last.RequestUri.AbsolutePath);
    }
}
