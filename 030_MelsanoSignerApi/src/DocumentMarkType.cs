namespace Melsano.Signer.Api
{
    /// <summary>
    /// Kind of mark drawn on a document page (members as the site uses them).
    /// </summary>
    public enum DocumentMarkType
    {
        Signature,
        Initials,
        SignatureInitials,
        AuthenticationStamp,
        VisualRepresentation,
        SignatureTitle,
        SignatureMark,
        // Members the site uses that this version lacked (appended).
        Rubric
    }
}
