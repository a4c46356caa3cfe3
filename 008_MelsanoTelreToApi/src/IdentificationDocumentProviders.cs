using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Api
{
	/// <summary>
	/// Single member numbered 1, so zero means no provider.
	/// </summary>
	public enum IdentificationDocumentProviders
	{
		[Code("FT_IDSC")]
		FaceTecIdScan = 1,

		// Names another version of the site gives (aliases keep the code of the value they name; new
		// values continue the numbering).
		[Code("FT_IDSC")]
		FaceTec = FaceTecIdScan,
		[Code("FT_IDSC")]
		FaceTec_IdScan = FaceTecIdScan,
		[Code("FF_SDOC")]
		FortFaceSdkDocument = 2,
		// the document captured on the frontend is the device SDK's FaceTec ID scan (the subject's document is stored only for it)
		[Code("FT_IDSC")]
		Frontend = FaceTecIdScan,
		[Code("FRST_IDN")]
		FrostIdns = 4,
		[Code("IDDC_VID")]
		IdDocVideo = 5,
	}
}
