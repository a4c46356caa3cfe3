/*
 * Appends every page of a PDF read from a stream to a PdfCopy, in page order from 1, after
 * consolidating named destinations. It then closes the reader.
 */
namespace iTextSharp.text.pdf
{
    public static class PdfCopyExtensions
    {
        public static PdfCopy Concat(this PdfCopy pdfCopy, Stream pdfStream)
        {
            var reader = new PdfReader(pdfStream, true);
            reader.ConsolidateNamedDestinations();

            for (var i = 1; i <= reader.NumberOfPages; i++)
            {
                var pdfImportedPage = pdfCopy.GetImportedPage(reader, i); ;
                pdfCopy.AddPage(pdfImportedPage);
            }
            reader.Close();

            return pdfCopy;
        }
    }
}
