namespace Melsano.TelreTo.Site.Classes.FortFace;

/// <summary>
/// Outcome of a FortFace document identification.
/// </summary>
public enum FortFaceDocumentIdentifyResults {
    /// <summary>
    /// None is the default value, meaning no result was set.
    /// </summary>
    None = 0,
    Done,
    FaceNotFound,
    Error
}
