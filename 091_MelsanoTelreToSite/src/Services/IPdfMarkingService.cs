/*
 * PDF marking: adding validation marks with an access link, adding a preview overlay, and applying
 * a PdfMarker to a PdfContext. The stream-based methods are asynchronous and cancellable, while
 * ApplyMarks runs synchronously and writes either to a stream or to a temporary file reference.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using Melsano.Pki.Pdf;
using Melsano.TelreTo.Site.Entities;

namespace Melsano.TelreTo.Site.Services
{
    public interface IPdfMarkingService
    {
        Task AddValidationMarksAsync(Stream inStream, PdfMarkingOptions options, string accessLink, Stream outStream, CancellationToken ct);
        Task AddPreviewOverlayAsync(Stream inStream, Stream outStream, CancellationToken ct);
        /// <param name="bypassMarksIfSigned">Whether to bypass marks when signed</param>
        void ApplyMarks(PdfMarker marker, PdfContext context, Stream outputStream, bool bypassMarksIfSigned = false);
        /// <param name="bypassMarksIfSigned">Whether to bypass marks when signed</param>
        void ApplyMarks(PdfMarker marker, PdfContext context, TempFileReference outputFile, bool bypassMarksIfSigned = false);
    }
}
