using iTextSharp.text.pdf;
using Melsano.Signer.Site.Services.WorkingFiles;
using Microsoft.Extensions.Logging;

namespace Melsano.Signer.Site.Classes.Pdfs
{
    /// <summary>
    /// AnchorOccurrences is null when the text layer could not be read, and empty when no anchors
    /// were requested.
    /// </summary>
    public record PdfInspection(bool IsSigned, int PageCount, Dictionary<PdfTextAnchor, List<PdfTextAnchorOccurrence>> AnchorOccurrences)
    {
        /// <summary>
        /// Inspects a PDF with a single open of it: signature detection, page count and the
        /// text layer scan are all performed while the document is open. The anchor scan is
        /// best-effort: when iTextSharp throws on the text layer, the failure is logged and
        /// the result falls back to an unknown (null) occurrence set rather than crashing
        /// the caller.
        /// </summary>
        public static PdfInspection Read(WorkingFile pdf, IReadOnlyCollection<PdfTextAnchor> anchors, ILogger logger, string fileName)
        {
            PdfReader reader = PdfReaders.Open(pdf);
            try
            {
                // All three values are read before the record is built, so every read happens
                // while the reader is still open.
                return new PdfInspection(
                    IsSigned: HomologationWatermark.HasSignatures(reader),
                    PageCount: reader.NumberOfPages,
                    AnchorOccurrences: findAnchors(reader, anchors, logger, fileName));
            }
            finally
            {
                reader.Close();
            }
        }

        private static Dictionary<PdfTextAnchor, List<PdfTextAnchorOccurrence>>? findAnchors(PdfReader reader, IReadOnlyCollection<PdfTextAnchor> anchors, ILogger logger, string fileName)
        {
            // With no anchors the text layer is never parsed, so an unreadable text layer is not
            // logged in that case.
            if (anchors.Count == 0)
            {
                return new Dictionary<PdfTextAnchor, List<PdfTextAnchorOccurrence>>();
            }
            try
            {
                return PdfTextAnchorFinder.Find(reader, anchors);
            }
            catch (Exception ex)
            {
                logger.LogWarning(ex, "Could not read the text layer of the file {FileName} to find anchored marks", fileName);
                // Null means unknown, which an empty dictionary cannot express.
                return null;
            }
        }
    }
}
