using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Api
{
	/// <summary>
	/// Starts at zero, so an unset value reads as PdfSignature. The codes are the persisted form,
	/// and several are shared with the face provider enums.
	/// </summary>
	public enum TransactionTypesV2
	{
		[Code("PDF_SIG")]
		PdfSignature = 0,

		[Code("CMS_SIG")]
		CmsSignature = 1,

		[Code("XML_SIG")]
		XmlSignature = 2,

		[Code("SIG_INS")]
		SignatureInspection = 3,

		[Code("SIG_VAL")]
		SignatureValidation = 4,

		[Code("CER_AUTH")]
		CertificateAuthentication = 5,

		[Code("TST")]
		Timestamp = 6,

		[Code("PDF_MRK")]
		AddPdfMarks = 7,

		[Code("PDF_STP")]
		PdfStamp = 8,

		[Code("DOC_LKP")]
		DocumentLookup = 9,

		[Code("PDC_LKP")]
		PendingDocumentLookup = 10,

		/// <summary>
		/// The same code appears in FaceCaptureProviders and FaceLivenessProviders.
		/// </summary>
		[Code("FT_LV3D")]
		FaceTecLiveness3d = 11,

		[Code("FT_L3DMU")]
		FaceTecLiveness3dMonthlyUser = 12,

		[Code("FT_IDSC")]
		FaceTecIdScanOnly = 13,

		[Code("FT_M3ID")]
		FaceTecMatch3d2dIdScan = 14,

		[Code("FT_LV2D")]
		FaceTecLiveness2d = 15,

		[Code("FT_EN3D")]
		FaceTecEnrollment3d = 16,

		/// <summary>
		/// Matches FaceAuthenticationProviders.FaceTecMatch3d3d in its code but not in its number,
		/// so map between the enums by Code, not by value.
		/// </summary>
		[Code("FT_3D3D")]
		FaceTecMatch3d3d = 17,

		[Code("FT_3D2D")]
		FaceTecMatch3d2d = 18,

		[Code("FT_3D2DL")]
		FaceTecMatch3d2dLowQuality = 19,

		[Code("FT_2D2D")]
		FaceTecMatch2d2d = 20,

		[Code("FT_2D2DL")]
		FaceTecMatch2d2dLowQuality = 21,

		[Code("FF_CPTR")]
		FortFaceCapture = 22,

		[Code("FF_LVNS")]
		FortFaceSdkLiveness = 23,

		[Code("DTV_FV3")]
		DatavalidFacialVerificationV3 = 24,

		[Code("PDF_ASE")]
		PdfArchivalSignatureExtension = 25,

		[Code("CMS_ASE")]
		CmsArchivalSignatureExtension = 26,

		[Code("XML_ASE")]
		XmlArchivalSignatureExtension = 27,

		[Code("PDFA_CNV")]
		PdfAConversion = 28,

		[Code("PDFA_VLD")]
		PdfAValidation = 29,

		// Names the site's controllers use for the same transactions.
		[Code("PDF_MRK")]
		PdfAddMarks = AddPdfMarks,

		[Code("FT_LV3D")]
		FaceTecLiveness = FaceTecLiveness3d,
	}

}
