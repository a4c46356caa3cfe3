namespace Melsano.Signer.Api.Settings;

/// <summary>
/// RequireForEveryDocumentAccess widens validation from e-mail-verified upload sources to every
/// access. DefaultValidationType takes the enum's zero value when omitted.
/// </summary>
public class DocumentAccessValidationConfigModel
{
    /// <summary>
    /// Enables document access validation feature
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// When enabled, requires validation on every document access (including immediately after upload).
    /// When disabled, validation is only required if the upload source has enabled email verification.
    /// </summary>
    public bool RequireForEveryDocumentAccess { get; set; }

    /// <summary>
    /// Default type of document access validation.
    /// </summary>
    public DocumentAccessValidationType DefaultValidationType { get; set; }
}
