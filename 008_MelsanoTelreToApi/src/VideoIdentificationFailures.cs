/*
 * Reasons a video identification fails, numbered 1 to 9 with codes of at most eight characters;
 * zero names no member, so default(VideoIdentificationFailures) matches no failure.
 */
using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Api
{
	public enum VideoIdentificationFailures
	{
		[Code("FCLVNFLD")]
		FaceLivenessFailed = 1,

		[Code("DCCPTFLD")]
		DocumentCaptureFailed = 2,

		[Code("VDCPTFLD")]
		VideoCaptureFailed = 3,

		[Code("NO_AUDIO")]
		VideoHasNoAudio = 4,

		[Code("BD_VIDEO")]
		BadVideo = 5,

		[Code("VD_LLVNS")]
		VideoBelowLivenessThreshold = 6,

		[Code("VD_LMTCH")]
		VideoBelowMatchThreshold = 7,

		[Code("ENDBVDPR")]
		SessionEndedBeforeVideoProcessingComplete = 8,

		[Code("ABORTED")]
		SessionAborted = 9
	}
}
