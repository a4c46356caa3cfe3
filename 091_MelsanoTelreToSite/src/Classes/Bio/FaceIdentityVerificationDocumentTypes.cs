namespace Melsano.TelreTo.Site.Classes.Bio;

/// <summary>
/// Document types whose face comparison can be delegated to an external face identity verification service.
/// </summary>
public enum FaceIdentityVerificationDocumentTypes {
    /// <summary>
    /// Brazilian CPF.
    /// </summary>
    Cpf = 1,
}
