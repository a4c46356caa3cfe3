namespace Melsano.Signer.Api.Documents
{
    /// <summary>
    /// Document creation checks the caller asks to skip.
    /// </summary>
    public class DocumentValidationOverrides
    {
        public bool DisableTagRequirement { get; set; }
        public bool DisableRegisteredTagLabelsRequirement { get; set; }
        public bool DisableRequireFolderOnDocumentCreation { get; set; }
    }
}
