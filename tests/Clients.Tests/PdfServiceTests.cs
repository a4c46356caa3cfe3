/*
 * Tests the PDF service client, built as a site registers it: AddPdfService bound to an in-memory
 * PdfService section holding the endpoint and API key. PDF/A validation reads blobs that the local
 * server holds by folder and name. Results come back as compliance, profile and failures. Error
 * responses, with or without a body, become PdfServiceException.
 */
using System.Text;
using Melsano.PdfService.Api;
using Melsano.PdfService.Api.Validation;
using Melsano.PdfService.Client;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using StandIns;

namespace Clients.Tests;

public class PdfServiceTests
{
    private static IPdfServiceClient clientFor(string endpoint)
    {
        var services = new ServiceCollection();
        // Configure receives the PdfService section itself, so Endpoint and ApiKey bind without
        // their prefix. The key matches the one the server is built with.
        services.AddPdfService().Configure(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["PdfService:Endpoint"] = endpoint,
            ["PdfService:ApiKey"] = "key",
        }).Build().GetSection("PdfService"));
        return services.BuildServiceProvider().GetRequiredService<IPdfServiceClient>();
    }

    [Fact]
    public async Task ValidatePdfA_ReadsTheResultAndMapsErrorsToPdfServiceException()
    {
        using var server = new PdfServiceServer("key");
        // The first blob declares PDF/A part 2, conformance B, in its metadata, which the server
        // reports as PdfA2b. The second is a PDF with no such declaration. The third is not a PDF.
        server.Blobs["docs/declared.pdf"] = Encoding.ASCII.GetBytes("%PDF-1.7\n<rdf:Description pdfaid:part=\"2\" pdfaid:conformance=\"B\"/>\n%%EOF");
        server.Blobs["docs/plain.pdf"] = Encoding.ASCII.GetBytes("%PDF-1.7\n%%EOF");
        server.Blobs["docs/notes.txt"] = Encoding.ASCII.GetBytes("notes");
        var client = clientFor(server.Url);

        var declared = await client.ValidatePdfAAsync(new ValidatePdfARequest { InputBlob = new BlobReference { Folder = "docs", Name = "declared.pdf" } });
        Assert.True(declared.IsCompliant);
        Assert.Equal(PdfAProfiles.PdfA2b, declared.Profile);
        var plain = await client.ValidatePdfAAsync(new ValidatePdfARequest { InputBlob = new BlobReference { Folder = "docs", Name = "plain.pdf" } });
        Assert.False(plain.IsCompliant);
        Assert.NotEmpty(plain.Failures);

        var error = await Assert.ThrowsAsync<PdfServiceException>(() => client.ValidatePdfAAsync(new ValidatePdfARequest { InputBlob = new BlobReference { Folder = "docs", Name = "notes.txt" } }));
        // The text file is refused as InvalidPdfFile, and that code arrives as the exception's
        // ErrorCode.
        Assert.Equal(ErrorCodes.InvalidPdfFile, error.ErrorCode);
    }

    /// <summary>Answers every call with the service's error status (422) and no body.</summary>
    private sealed class BodilessErrorServer : StandInServer
    {
        /// <summary>
        /// The empty byte array makes a 422 response with no error for the client to read.
        /// </summary>
        protected override Answer Respond(System.Net.HttpListenerRequest request, byte[] body) => new(422, "application/json", []);
    }

    [Fact]
    public async Task ValidatePdfA_ErrorWithoutABodyIsStillPdfServiceException()
    {
        using var server = new BodilessErrorServer();
        var client = clientFor(server.Url);

        var error = await Assert.ThrowsAsync<PdfServiceException>(() => client.ValidatePdfAAsync(new ValidatePdfARequest { InputBlob = new BlobReference { Folder = "docs", Name = "declared.pdf" } }));
        // With no body to parse, the exception is still raised, but ErrorCodeStr stays null.
        Assert.Null(error.ErrorCodeStr);
    }
}
