namespace Melsano.TelreTo.Site.Classes.FortFace;

/// <summary>
/// String values of the <c>status</c> discriminator returned by FortFace document identification.
/// </summary>
public static class FortFaceIdentifyStatuses {
    /// <summary>
    /// Discriminator strings compared against FortFace responses; they must match its wire values
    /// exactly.
    /// </summary>
    public const string Done = "DONE";
    public const string FaceNotFound = "FACE_NOT_FOUND";
    public const string InternalError = "INTERNAL_ERROR";
    public const string EnrollNotFound = "ENROLL_NOT_FOUND";
    public const string GalleryNotFound = "GALLERY_NOT_FOUND";
}
