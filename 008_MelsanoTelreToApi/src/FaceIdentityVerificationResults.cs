using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Api
{
	/// <summary>
	/// Numbering starts at 1, so zero means no result was set.
	/// </summary>
	public enum FaceIdentityVerificationResults
	{
		[Code("M_GOOD")]
		GoodMatch = 1,

		[Code("M_UNCRTN")]
		UncertainMatch = 2,

		[Code("M_BAD")]
		BadMatch = 3,

		/// <summary>
		/// Both Unavailable and BadImage mean no match verdict was reached.
		/// </summary>
		[Code("UNAVLBLE")]
		Unavailable = 4,

		[Code("BAD_IMGE")]
		BadImage = 5,

		// Names another version of the site gives (aliases keep the code of the value they name; new
		// values continue the numbering).
		[Code("M_GOOD")]
		Good = GoodMatch,
		[Code("M_GOOD")]
		Match = GoodMatch,
		[Code("M_GOOD")]
		Success = GoodMatch,
		[Code("M_UNCRTN")]
		Uncertain = UncertainMatch,
		[Code("M_BAD")]
		NoMatch = BadMatch,
		[Code("UNAVLBLE")]
		MissingImage = Unavailable,
	}
}
