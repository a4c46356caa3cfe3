using System;
using System.Collections.Generic;
using System.IO;
using Melsano.Pki.Stores;

#pragma warning disable 1591

namespace Melsano.Pki.Pades {
	/// <summary>
	/// Interface for PDF manipulation. Must be implemented to 
	/// support PAdES signatures, to support the various PDF readers out there.
	/// There are standard implementations available for iTextSharp 5.
	/// </summary>
    [Obsolete("There is no need for setting an external Pdf Handler")]
	public interface IPdfHandler {
		/// <summary>
		/// Callers check these before asking for DSS or visual-representation work the handler
		/// cannot do.
		/// </summary>
		bool CanHandleDss { get; }
		bool CanHandleVisualRepresentation { get; }

		/// <summary>
		/// Loads the document every later call works on, so it comes first.
		/// </summary>
		void SetPdf(byte[] pdf);
		void CreateSignatureDictionary(PadesFilters filter);
		void SetCertificationLevel(PadesCertificationLevel level);
		/// <summary>
		/// The estimate sizes the space reserved for the CMS; Finalize must then supply a CMS that
		/// fits in it.
		/// </summary>
		Stream GenarateRangeBytes(int estimatedCmsLength);
        /// <summary>
        /// Writes the CMS into the reserved space, completing the signature begun by
        /// GenarateRangeBytes.
        /// </summary>
        void Finalize(byte[] cms);
		void SetSigningDateM(DateTimeOffset signingDate);
		void SetVisualRepresentation(PadesVisualRepresentation visual, DateTimeOffset? signingTime);
		string GetSignatureFieldName();
		void AddToDss(IEnumerable<DssEntry> entries);
		void AddTimestamp(ITimestampRequester tsRequester);
		byte[] GetSignedPdf();
		ICollection<PadesSignerInfo> GetSigners();
		ICollection<string> GetBlankSignaturesNames();
		/// <summary>
		/// Returns the bytes covered by the named signature field's byte range.
		/// </summary>
		byte[] GetRangeBytes(string signatureFieldName);
		ICertificateStore GetCertificateStoreFromDss();
		/// <summary>
		/// A null field name asks for the document's DSS rather than one signature's.
		/// </summary>
		Dss GetDss(string signatureFieldName = null);
	}	
}
