/*
 * Holds a session's face-to-document match flag and document provider, each nullable.
 */
namespace Melsano.TelreTo.Api.Bio.Sessions
{
	public interface IBioIdentificationDocumentCaptureSessionModel
	{
		bool? MatchFaceToDocument { get; set; }

		IdentificationDocumentProviders? IdentificationDocumentProvider { get; set; }
	}
}
