/*
 * Per-format signing options grouped in one place: PDF, CMS and XML. PdfSignatureOptions carries
 * the same settings as PadesSignaturePostRequestBase, but PdfMarks is named Marks and there is an
 * extra ConvertToPdfA flag. It has none of the base request's length or pattern attributes.
 */
using Melsano.TelreTo.Api.PadesSignature;
using Melsano.TelreTo.Api.XmlSignature;
using System.Collections.Generic;

namespace Melsano.TelreTo.Api.Signature {

	public class PdfSignatureOptions {
		public PadesVisualRepresentationModel VisualRepresentation { get; set; }
		public PadesMeasurementUnits? MeasurementUnits { get; set; }
		public PadesPageOptimizationModel PageOptimization { get; set; }
		public string Reason { get; set; }
		public string CustomSignatureFieldName { get; set; }
		public List<PdfMarkModel> Marks { get; set; }
		public bool BypassMarksIfSigned { get; set; }
		public PadesCertificationLevel? CertificationLevel { get; set; }
		public bool ConvertToPdfA { get; set; }
	}

	public class CmsSignatureOptions {
		/// <summary>
		/// Either hashes of the data or a reference to the data file. DataHashes is a list, so more
		/// than one digest algorithm can be given.
		/// </summary>
		public List<DigestAlgorithmAndValueModel> DataHashes { get; set; }
		public FileReferenceModel DataFile { get; set; }
		public bool Detached { get; set; }
	}

	public class XmlSignatureOptions {
		public XmlSignatureTypes Type { get; set; }
		public string ElementToSignId { get; set; }
		public XmlElementLocationModel SignatureElementLocation { get; set; }
		/// <summary>
		/// Set instead of ElementToSignId to find the element by XPath; the site resolves it to an ID.
		/// </summary>
		public XmlXPathModel ElementToSignXPath { get; set; }
	}
}
