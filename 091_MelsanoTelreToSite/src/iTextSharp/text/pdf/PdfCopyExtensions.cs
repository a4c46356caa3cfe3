/*
 * Appends every page of a PDF stream to a PdfCopy and returns the copy so further calls can chain.
 */
namespace iTextSharp.text.pdf;

public static class PdfCopyExtensions {
    extension(PdfCopy pdfCopy) {
        public PdfCopy Concat(Stream pdfStream) {
            var reader = new PdfReader(pdfStream, true);
            reader.ConsolidateNamedDestinations();

            // iText numbers pages from 1, so the loop runs from 1 up to and including
            // NumberOfPages.
            for (int page = 1; page <= reader.NumberOfPages; page++) {
                var page1 = pdfCopy.GetImportedPage(reader, page);
                pdfCopy.AddPage(page1);
            }

            // The reader is closed only after all of its pages have been imported and added.
            reader.Close();
            return pdfCopy;
        }
    }
}
