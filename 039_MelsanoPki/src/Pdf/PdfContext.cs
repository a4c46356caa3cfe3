using System;
using System.IO;
using System.Linq;
using Melsano.Pki.Pades;

namespace Melsano.Pki.Pdf
{
    /// <summary>
    /// Contexto de leitura de PDF.
    /// </summary>
    public class PdfContext : PdfMarker.Context
    {
        internal PdfContext()
        {
        }

        /// <summary>
        /// Cria um contexto a partir de um PDF.
        /// </summary>
        /// <param name="pdf">Byte array do PDF</param>
        /// <returns>Novo contexto de leitura</returns>
        public static PdfContext Create(byte[] pdf)
        {
            // The stream is never disposed here; the reader owns it.
            return Create(new MemoryStream(pdf));
        }

        /// <summary>
        /// Cria um contexto a partir de um PDF.
        /// </summary>
        /// <param name="pdf">Stream do PDF</param>
        /// <returns>Novo contexto de leitura</returns>
        public static PdfContext Create(Stream pdf)
        {
            try
            {
                // Only the reader constructor is wrapped; reader errors become library exceptions
                // through TryMapITextSharpException.
                return new PdfContext { Reader = new iTextSharp.text.pdf.PdfReader(pdf) };
            }
            catch (Exception ex)
            {
                Exception mapped;
                if (TryMapITextSharpException(ex, out mapped))
                {
                    // Throwing the mapped exception starts a new stack trace, but the original
                    // error stays available as the inner exception.
                    throw mapped;
                }
                else
                {
                    // Errors that are not mapped are rethrown with their original stack trace.
                    throw;
                }
            }
        }

        /// <summary>
        /// Cria um contexto a partir de uma assinatura PADES.
        /// </summary>
        /// <param name="pades">Assinatura PAdES</param>
        /// <returns>Novo contexto de leitura</returns>
        public static PdfContext Create(PadesSignature pades)
        {
            // Shares the reader of the signature, so closing one affects the other.
            return new PdfContext { Reader = pades.PdfHandler.Reader};
        }

        internal static bool TryMapITextSharpException(
            Exception exception, out Exception mapped
            )
        {
            mapped = null;
            // Both a bad password and unsupported encryption are reported as password protected.
            if (
                exception is iTextSharp.text.pdf.BadPasswordException
                ||
                exception is iTextSharp.text.exceptions.UnsupportedPdfException
                )
            {
                mapped = new PasswordProtectedPdfException(exception.Message, exception);
                return true;
            }
            else if (exception is iTextSharp.text.exceptions.InvalidPdfException)
            {
                mapped = new InvalidPdfException(exception.Message, exception);
                return true;
            }
            else if (exception is iTextSharp.text.DocumentException)
            {
                // Only a DocumentException whose message contains "missing endstream", in any
                // case, counts as an invalid PDF; other DocumentExceptions are not mapped.
                if ((exception.Message ?? string.Empty).ToLower()
                    .Contains(
                        "missing endstream"
                        ))
                {
                    mapped = new InvalidPdfException(exception.Message, exception);
                    return true;
                }
            }
            return false;
        }
    }
}
