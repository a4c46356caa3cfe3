/*
 * Holds one shared developer-extension descriptor with the ESIC prefix, PDF version 1.7 and
 * extension level 5.
 */
using iTextSharp.text.pdf;

namespace Melsano.Pki.Pades.Valdeza
{
    class ZPdfDeveloperExtension
    {
        public static readonly iTextSharp.text.pdf.PdfDeveloperExtension ESIC_1_7_EXTENSIONLEVEL5 = new iTextSharp.text.pdf.PdfDeveloperExtension(ZPdfName.ESIC, PdfWriter.PdfVersion17, 5);
    }
}
