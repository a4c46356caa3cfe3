using Melsano.Signer.Site.Services.WorkingFiles;

namespace Melsano.Signer.Site.Classes.Pdfs
{
    public static class PdfReaders
    {
        /// <summary>
        /// Opens a PDF straight off its file when the <see cref="WorkingFile"/> has one,
        /// and through its stream otherwise.
        /// </summary>
        public static iTextSharp.text.pdf.PdfReader Open(WorkingFile file)
        {
            // Without a file path, the content comes from a stream opened here.
            return file.FilePath is null
                ? new iTextSharp.text.pdf.PdfReader(file.OpenRead(), true)
                : new iTextSharp.text.pdf.PdfReader(file.FilePath);
        }
    }
}
