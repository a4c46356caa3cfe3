/*
 * Wraps a StampPdfResponse for StampPdfAsync callers; File stays null when the response carries no
 * file, otherwise it is a FileReference bound to the service.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.PadesSignature;
using System.IO;

namespace Melsano.TelreTo.Client
{
    /// <summary>
    /// Result for the StampPdf action.
    /// </summary>
    public class StampPdfResult
    {
        public FileReference File { get; set; }

        internal StampPdfResult(ITelreToService service, StampPdfResponse response)
        {
            if (response.File != null)
            {
                File = new FileReference(service, response.File);
            }
        }
    }
}
