/*
 * Holds the PAdES signing options taken from a signature start request and turns their API models
 * into the PKI SDK objects used for signing. The instance implements IPdfCoordinatesSystem and
 * passes itself, with the signer's certificate, to each model's ToEntity. Marks and the visual
 * representation are therefore converted in the context of these same options. The start-request
 * constructor copies every value as given, and each conversion method can be called only after its
 * matching property is set.
 */
namespace Melsano.TelreTo.Site.Classes
{
    using Melsano.TelreTo.Api.PadesSignature;
    using Melsano.Pki;
    using System.Collections.Generic;
    using Melsano.Pki.Pdf;
    using Melsano.Pki.Pades;

    /// <summary>
    /// PAdES look and feel and measurement unit options for PDF signatures.
    /// </summary>
    public class PadesSignatureOptions : IPdfCoordinatesSystem
    {
        /// <summary>
        /// The visual representation model used on the signature.
        /// </summary>
        public PadesVisualRepresentationModel VisualRepresentation { get; set; }

        /// <summary>
        /// An array of PDF marks to be added to the document before signing.
        /// </summary>
        public List<PdfMarkModel> PdfMarks { get; set; }

        /// <summary>
        /// Whether to apply PDF marks to an already signed PDF.
        /// </summary>
        public bool BypassMarksIfSigned { get; set; }

        /// <summary>
        /// The unit of measurement used in visual positioning coordinates.
        /// </summary>
        public PadesMeasurementUnits? MeasurementUnits { get; set; }

        /// <summary>
        /// Options of PDF file size optimization to be applied. If this optional paramater is
        /// not set, no optimizations will be applied.
        /// </summary>
        public PadesPageOptimizationModel PageOptimization { get; set; }

        /// <summary>
        /// Custom name for the PDF signature field. If this optional parameter is not set, a
        /// name will be generated.
        /// </summary>
        public string CustomSignatureFieldName { get; set; }

        /// <summary>
        /// An optional reason for the signature.
        /// </summary>
        public string Reason { get; set; }

        /// <summary>
        /// Gets or sets the certification level of the extensions. This property is optional
        /// and if set only the first signature extension will take effect, thus it should only
        /// be set for the first one, otherwise it will throw an exception.
        /// </summary>
        public PadesCertificationLevel? CertificationLevel { get; set; }

        /// <summary>
        /// Leaves every property null or false, for callers that fill in the options themselves.
        /// </summary>
        public PadesSignatureOptions()
        {
        }

        /// <summary>
        /// No value is checked or defaulted here; nulls from the request are kept and only matter
        /// when a conversion method is called.
        /// </summary>
        public PadesSignatureOptions(SignatureProcess.StartRequest request)
        {
            this.VisualRepresentation = request.PadesVisualRepresentation;
            this.PdfMarks = request.PdfMarks;
            this.BypassMarksIfSigned = request.BypassMarksIfSigned;
            this.MeasurementUnits = request.PadesMeasurementUnits;
            this.PageOptimization = request.PadesPageOptimization;
            this.CustomSignatureFieldName = request.CustomSignatureFieldName;
            this.CertificationLevel = request.CertificationLevel;
            this.Reason = request.Reason;
        }

        /// <summary>
        /// Gets the converted Pdf Marks for the PKI SDK object.
        /// </summary>
        /// <param name="certificate">The selected certificate by the user.</param>
        /// <returns>A list of the Pdf marks.</returns>
        public List<PdfMark> GetConvertedPdfMarks(PKCertificate certificate)
        {
            // ConvertAll keeps the marks in their list order; PdfMarks must be non-null, since
            // calling ConvertAll on a null list throws.
            return this.PdfMarks.ConvertAll(m => m.ToEntity(this, certificate));
        }

        /// <summary>
        /// Gets the Visual Representatiom for the PKI SDK PDF file representation.
        /// </summary>
        /// <param name="certificate">The selected certificate by the user.</param>
        /// <returns>the visual representation.</returns>
        public PadesVisualRepresentation2 GetConvertedVisualRepresentation(PKCertificate certificate)
        {
            // VisualRepresentation must be set before this call; the options object itself is
            // passed as the coordinates system for the conversion.
            return VisualRepresentation.ToEntity(this, certificate);
        }
    }
}
