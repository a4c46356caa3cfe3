/*
 * Names the kinds of transactions, each paired with a short string code through the Code
 * attribute. Primary members run from 0 through 57 with no gaps, and every alias repeats its
 * target's number and code, so codes and numbers correspond one to one. Codes are unique only
 * inside this enum: several FaceTec codes also appear on provider enums under other numbers.
 */
using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Api
{
	public enum TransactionTypesV2
	{
		/// <summary>
		/// Being zero, PdfSignature is also default(TransactionTypesV2), so an unset value reads as
		/// a PDF signature.
		/// </summary>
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
		/// FT_LV3D here is 11, while FaceLivenessProviders gives the same code to 1; decoding a
		/// code needs its enum type.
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

		[Code("FT_3D3D")]
		FaceTecMatch3d3d = 17,

		[Code("FT_3D2D")]
		FaceTecMatch3d2d = 18,

		/// <summary>
		/// Low-quality matches are separate transactions, 19 and 21, whose codes add an L to the
		/// codes of 18 and 20.
		/// </summary>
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

		/// <summary>
		/// FaceTecLiveness aliases the 3D liveness, 11, not FaceTecLiveness2d, 15.
		/// </summary>
		[Code("FT_LV3D")]
		FaceTecLiveness = FaceTecLiveness3d,

		// Names another version of the site uses: the same transactions where the meaning
		// matches, new members for the others.
		[Code("TST")]
		Timestamps = Timestamp,

		[Code("SIG_VAL")]
		ValidationV2 = SignatureValidation,

		[Code("SIG_INS")]
		InspectionV2 = SignatureInspection,

		[Code("PDF_MRK")]
		PdfMarks = AddPdfMarks,

		[Code("CER_AUTH")]
		Authentications = CertificateAuthentication,

		[Code("CMS_SIG")]
		SignaturesCades = CmsSignature,

		[Code("DTV_FV3")]
		DatavalidFaceValidationV3 = DatavalidFacialVerificationV3,

		[Code("FT_L3DMU")]
		FaceTecLiveness3DMonthlyUser = FaceTecLiveness3dMonthlyUser,

		[Code("FF_LVNS")]
		FortFaceLiveness = FortFaceSdkLiveness,

		[Code("FF_CPTR")]
		FortFaceCaptureV1 = FortFaceCapture,

		[Code("PDF_ASE")]
		PAdESLTExtension = PdfArchivalSignatureExtension,

		[Code("CMS_ASE")]
		CAdESAExtension = CmsArchivalSignatureExtension,

		[Code("XML_ASE")]
		XAdESAExtension = XmlArchivalSignatureExtension,

		/// <summary>
		/// Despite its name this alias is 17, FaceTecMatch3d3d with code FT_3D3D, not the liveness
		/// value 11.
		/// </summary>
		[Code("FT_3D3D")]
		FaceTec3d3dLiveness = FaceTecMatch3d3d,

		/// <summary>
		/// New members continue at 30 after the last earlier primary, 29; the aliases above take no
		/// numbers of their own.
		/// </summary>
		[Code("SIG_PDXD")]
		SignaturesPadesOrXades = 30,

		[Code("SIG_RAW")]
		SignaturesRaw = 31,

		[Code("DOC_VLD")]
		DocumentValidation = 32,

		[Code("OPR_INS")]
		OperationInspection = 33,

		[Code("INT_VAL")]
		InteractiveValidation = 34,

		[Code("PDF_OPN")]
		PadesOpen = 35,

		[Code("DOC_VIEW")]
		ViewDocument = 36,

		[Code("DOC_VWAW")]
		ViewDocumentAwaiting = 37,

		[Code("RSIG_CLI")]
		EmitClientApiRemoteSignature = 38,

		[Code("RSIG_SRV")]
		EmitServerSignature = 39,

		[Code("PDF_SIGR")]
		PadesSignatureWithRevocationInfo = 40,

		[Code("TST_REV")]
		TimestampWithRevocationInfo = 41,

		[Code("TST_PUR")]
		TimestampPurchase = 42,

		/// <summary>
		/// CER_AUTN differs from CER_AUTH by one letter, yet they are distinct values, 43 and 5.
		/// </summary>
		[Code("CER_AUTN")]
		CertificateAuthenticationWithNonce = 43,

		[Code("CPT_FT3D")]
		CaptureFaceTecLiveness3D = 44,

		[Code("CPT_L2DI")]
		CaptureLiveness2DInitiated = 45,

		[Code("CPT_L3DI")]
		CaptureLiveness3DInitiated = 46,

		[Code("FAU_L2D")]
		FaceAuthenticationLiveness2D = 47,

		[Code("FAU_L3D")]
		FaceAuthenticationLiveness3D = 48,

		[Code("FID_VRF")]
		FaceIdentityVerification = 49,

		[Code("FLV_2DC")]
		FaceLiveness2DCheck = 50,

		[Code("FT_IDOCR")]
		FaceTecDataIdOcr = 51,

		[Code("FT_IDOCM")]
		FaceTecDataIdOcrWithFaceTecMatch = 52,

		[Code("IDFM_NM")]
		IdentificationDocumentFaceMatchingExecutedNotMatching = 53,

		[Code("IDPP_EX")]
		IdentificationDocumentPinpointExecuted = 54,

		[Code("SRP_SML2")]
		SerproSML2IdentityVerified = 55,

		[Code("VGF1_DM")]
		VigiFaceV1DocumentMatching = 56,

		/// <summary>
		/// The highest value is 57, so the next free number is 58.
		/// </summary>
		[Code("VGF2_DM")]
		VigiFaceV2DocumentMatching = 57,
	}


}
