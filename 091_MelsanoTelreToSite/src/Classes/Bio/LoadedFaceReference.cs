/*
 * Groups a loaded face reference: the image blob, the FaceTec face map as raw bytes and as an
 * entity, the subject face image, and the session and attempt it came from.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Entities;

namespace Melsano.TelreTo.Site.Classes.Bio;

public class LoadedFaceReference
{
	public BlobModel Image { get; set; }
	public byte[] FaceTecFaceMapBytes { get; set; }
	public BioSubjectFaceImage SubjectFaceImage { get; set; }
	public FaceTecFaceMap FaceMap { get; set; }
	public FaceTecAttempt OriginFaceTecAttempt { get; set; }
	public FaceTecSession OriginFaceTecSession { get; set; }
	public FortFaceSession OriginFortFaceSession { get; set; }
}
