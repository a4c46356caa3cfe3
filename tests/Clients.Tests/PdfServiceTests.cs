using Melsano.PdfService.Api;
using Melsano.PdfService.Api.Validation;
using Melsano.PdfService.Client;
using Microsoft.Extensions.DependencyInjection;

namespace Clients.Tests;

public class PdfServiceTests
{
    /// <summary>
    /// PDF service stand-in: needs the API key in X-Api-Key, answers a validation, and refuses a blob it
    /// can't read with the service's 422 error model.
    /// </summary>
    [Fact]
    public async Task ValidatePdfA_ReadsTheResultAndMapsErrorsToPdfServiceException()
    {
        using var server = new LocalHttp((request, body) =>
        {
            if (request.Headers["X-Api-Key"] != "key")
                return (401, "");
            return body.Contains("\"good\"")
                ? (200, "{\"isCompliant\":true,\"profile\":\"" + PdfAProfiles.PdfA2b + "\",\"failures\":[]}")
                : (422, "{\"code\":\"InvalidPdfFile\"}");
        });
        var services = new ServiceCollection();
        services.AddPdfService(o => { o.Endpoint = server.Url; o.ApiKey = "key"; });
        var client = services.BuildServiceProvider().GetRequiredService<IPdfServiceClient>();

        var result = await client.ValidatePdfAAsync(new ValidatePdfARequest { InputBlob = new BlobReference { Name = "good" } });
        Assert.True(result.IsCompliant);

        var error = await Assert.ThrowsAsync<PdfServiceException>(() => client.ValidatePdfAAsync(new ValidatePdfARequest { InputBlob = new BlobReference { Name = "bad" } }));
        Assert.Equal(ErrorCodes.InvalidPdfFile, error.ErrorCode);
    }
}
