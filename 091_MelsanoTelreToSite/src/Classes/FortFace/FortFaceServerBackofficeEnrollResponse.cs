namespace Melsano.TelreTo.Site.Classes.FortFace;

/// <summary>The FortFace server's back-office enroll reply.</summary>
public class FortFaceServerBackofficeEnrollResponse {
}
