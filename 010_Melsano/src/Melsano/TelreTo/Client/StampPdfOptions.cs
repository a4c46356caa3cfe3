/*
 * Settable options passed to StampPdfAsync; TimestampTier and the field name are plain strings,
 * and ForceBlobResult defaults to false.
 */
using Melsano.TelreTo.Api.PadesSignature;

namespace Melsano.TelreTo.Client
{
    /// <summary>
    /// Options for the StampPdf operation.
    /// </summary>
    public class StampPdfOptions
    {

        public string TimestampTier { get; set; }

        public string CustomSignatureFieldName { get; set; }

        public string Reason { get; set; }

        public bool ForceBlobResult { get; set; }

        public PadesVisualRepresentationModel VisualRepresentation { get; set; }
        
    }
}
