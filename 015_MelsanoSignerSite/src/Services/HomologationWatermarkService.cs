using iTextSharp.text.pdf;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Services.WorkingFiles;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Services
{
    /// <summary>
    /// Stamps the test-environment watermark on PDFs, leaving already signed PDFs unchanged so that
    /// their signatures stay valid.
    /// </summary>
    public class HomologationWatermarkService
    {
        private readonly Configuration.HomologationWatermarkConfig config;
        private readonly ILogger<HomologationWatermarkService> logger;

        public HomologationWatermarkService(
            IOptions<Configuration.HomologationWatermarkConfig> config,
            ILogger<HomologationWatermarkService> logger)
        {
            this.config = config.Value;
            this.logger = logger;
        }

        /// <summary>
        /// Writes the watermark on the PDF being uploaded, skipping it when the PDF is already signed,
        /// directly onto the temp file stream. Returns if the watermark was written.
        /// </summary>
        public bool WriteOnUpload(WorkingFile source, Stream output, string fileName)
        {
            return writeOnUpload(Classes.Pdfs.PdfReaders.Open(source), output, fileName);
        }

        /// <summary>
        /// Writes the watermark on PDFs that are not temp files, skipping it when the PDF is already
        /// signed, returning the processed PDF stream, which may be a new stream or the same one.
        /// </summary>
        public MemoryStream WriteOnUpload(MemoryStream pdf, string fileName)
        {
            var output = PooledStreamManager.GetStream();

            // The wrapper keeps the reader's close from disposing pdf, which is returned when no
            // watermark is written.
            var reader = new PdfReader(new Classes.IndisposableStream<Stream>(pdf.SeekBegin()), true);

            // The wrapper keeps output open after writing, since output is returned to the caller.
            if (writeOnUpload(reader, new Classes.IndisposableStream<Stream>(output), fileName))
            {
                // The caller hands over pdf: whichever stream is not returned is disposed here,
                // and the returned one is rewound.
                pdf.Dispose();
                return output.SeekBegin();
            }

            output.Dispose();
            return pdf.SeekBegin();
        }

        private bool writeOnUpload(PdfReader reader, Stream output, string fileName)
        {
            try
            {
                if (Classes.Pdfs.HomologationWatermark.HasSignatures(reader))
                {
                    logger.LogWarning("Skipping the homologation watermark on {FileName} because it is already signed", fileName);
                    return false;
                }

                return Classes.Pdfs.HomologationWatermark.Write(reader, output, config.Title, config.Subtitle, firstPage: 1);
            }
            finally
            {
                // The reader is closed on every path, including the skip for signed PDFs and a
                // failed write.
                reader.Close();
            }
        }

        /// <summary>
        /// Writes the watermark on the pages starting at the provided one, into the provided output.
        /// </summary>
        public void WriteFromPage(Stream pdf, Stream output, int firstPage)
        {
            var reader = new PdfReader(new Classes.IndisposableStream<Stream>(pdf.SeekBegin()), true);

            try
            {
                // The wrapper keeps output open, because the unchanged PDF may still have to be
                // copied into it.
                if (Classes.Pdfs.HomologationWatermark.Write(reader, new Classes.IndisposableStream<Stream>(output), config.Title, config.Subtitle, firstPage))
                {
                    return;
                }
            }
            finally
            {
                reader.Close();
            }

            // When nothing was written, the input is copied unchanged, so output always ends up
            // holding a PDF.
            pdf.SeekBegin().CopyTo(output);
        }

        public MemoryStream WriteFromPage(MemoryStream pdf, int firstPage)
        {
            var output = PooledStreamManager.GetStream();

            WriteFromPage(pdf, output, firstPage);

            // The caller must not use pdf after this call.
            pdf.Dispose();

            return output.SeekBegin();
        }
    }
}
