/*
 * Lists actions numbered 0 to 7, each with a three-letter code; since Enroll is zero, an unset
 * value reads as Enroll.
 */
using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Api
{
	[FortFaceServerEnum]
	public enum FortFaceActions
	{
		[Code("ENR")]
		Enroll = 0,

		[Code("IDF")]
		Identify = 1,

		[Code("SRC")]
		Search = 2,

		[Code("LVN")]
		Liveness = 3,

		[Code("UEN")]
		UpdateEnroll = 4,

		[Code("DEN")]
		DeleteEnroll = 5,

		[Code("DOC")]
		Document = 6,

		[Code("CAP")]
		Capture = 7,
	}
}
