/*
 * Exposes two PDF operations, adding marks and stamping, each gated by a permission attribute and
 * counted by transaction limiting. Both let the PDF service write the result into a temporary
 * file, rewind it, and hand the stream to the file returner. Marks come back through the legacy
 * file result, while a stamp comes back as a file reference.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.File;
using Melsano.TelreTo.Api.Pdf;
using Melsano.TelreTo.Api.Signature;
using Melsano.TelreTo.Site.Authorization;
using Melsano.TelreTo.Site.Filters;
using Melsano.TelreTo.Site.Services;
using Melsano.Spa.Engine.Classes;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.TelreTo.Site.Controllers;

/// <summary>
/// Controller which exposes general PDF operations
/// </summary>
[ApiController]
[DocumentedApi]
public class PdfController : ControllerBase
{
    private readonly FileReturner fileReturner;
    private readonly TempFileProvider tempFileProvider;
    private readonly Services.PdfService pdfService;

    /// <summary>
    /// Create a controller instance
    /// </summary>
    public PdfController(
        FileReturner fileReturner,
        TempFileProvider tempFileProvider,
        Services.PdfService pdfService)
    {
        this.fileReturner = fileReturner;
        this.tempFileProvider = tempFileProvider;
        this.pdfService = pdfService;
    }
    /// <summary>
    /// Add marks to the given PDF document
    /// </summary>
    [HttpPost("/Api/Pdf/AddMarks")]
    [RequirePermission(Api.Permissions.PdfAddMarks_AddMarks, crossAccount: false)]
    [TransactionLimiting(Api.TransactionTypesV2.PdfAddMarks)]
    public async Task<PdfAddMarksResponse> AddMarks(PdfAddMarksRequest request)
    {
        using var tempFile = tempFileProvider.Create();

        // The service writes the marked PDF into the temporary file; the request's ForceBlobResult
        // is then handed to the file returner along with the stream.
        await pdfService.AddMarksAsync(request, tempFile);

        // Writing leaves the stream at its end, so it is rewound before it is read back.
        tempFile.Rewind();

        var file = await fileReturner.GetLegacyFileAsync(tempFile.Stream, "application/pdf", request.ForceBlobResult);
        return new PdfAddMarksResponse { File = file };
    }

    /// <summary>
    /// Add a visual stamp to a PDF document
    /// </summary>
    [HttpPost("/api/pdf/stamp")]
    [RequirePermission(Api.Permissions.PdfStamp_Stamp, crossAccount: false)]
    [TransactionLimiting(Api.TransactionTypesV2.PdfStamp)]
    [TransactionLimiting(Api.TransactionTypesV2.PadesOpen)]
    public async Task<StampPdfResponse> AddStamp(StampPdfRequest request)
    {
        // Stamping is counted against both the PdfStamp and PadesOpen transaction types. The
        // temporary file is disposed when the method returns, after the file returner has read it.
        using var tempFile = tempFileProvider.Create();

        await pdfService.ProcessStampPdfRequestAsync(request, tempFile);

        tempFile.Rewind();

        var file = await fileReturner.GetFileReferenceAsync(tempFile.Stream, "application/pdf", request.ForceBlobResult);
        return new StampPdfResponse { File = file };
    }
}
