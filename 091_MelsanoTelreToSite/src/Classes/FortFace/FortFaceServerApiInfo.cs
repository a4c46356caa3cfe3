namespace Melsano.TelreTo.Site.Classes.FortFace;

/// <summary>The FortFace server's API details, kept as they come with a capture.</summary>
public class FortFaceServerApiInfo {
}
