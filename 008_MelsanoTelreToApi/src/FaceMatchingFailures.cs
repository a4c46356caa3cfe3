using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Api
{
	/// <summary>
	/// The 1 and 2 refer to the first and second image of the compared pair.
	/// </summary>
	public enum FaceMatchingFailures
	{
		[Code("BAD_IMG1")]
		BadFaceImage1 = 1,

		[Code("BAD_IMG2")]
		BadFaceImage2 = 2,

		// Names another version of the site gives (aliases keep the code of the value they name; new
		// values continue the numbering).
		[Code("BAD_IMG1")]
		FirstImageNotADocument = BadFaceImage1,
		[Code("BAD_IMG2")]
		SecondImageNotADocument = BadFaceImage2,
	}
}
