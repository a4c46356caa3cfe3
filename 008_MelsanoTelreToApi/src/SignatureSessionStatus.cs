using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Api
{
	/// <summary>
	/// Numbering starts at 1, so zero means no status. Codes are single letters and must stay
	/// unique.
	/// </summary>
	public enum SignatureSessionStatus
	{
		[Code("P")]
		Pending = 1,

		[Code("R")]
		Processing = 2,

		[Code("C")]
		Completed = 3,

		/// <summary>
		/// The code is Q, not C, because Completed already uses C.
		/// </summary>
		[Code("Q")]
		UserCancelled = 4,

		[Code("X")]
		Expired = 5,

		/// <summary>
		/// The code is E, not R, because Processing already uses R.
		/// </summary>
		[Code("E")]
		ProcessingError = 6,

		// Names another version of the site gives the same states (same codes, so either name
		// encodes alike): a closed session takes no more signatures and is processing the ones it
		// has until it completes.
		[Code("R")]
		Closed = Processing,
		[Code("R")]
		Executing = Processing,
		[Code("Q")]
		Cancelled = UserCancelled,
	}
}
