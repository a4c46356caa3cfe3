namespace Melsano.Signer.Api
{
    /// <summary>
    /// Specifies the kind of search to be performed in a global bulk search.
    /// </summary>
    public enum DocumentQueryTypes
    {
        /// <summary>
        /// By document name.
        /// </summary>
        Name,
        /// <summary>
        /// By document key.
        /// </summary>
        Key,
        /// <summary>
        /// By document ID.
        /// </summary>
        Id,
        /// <summary>
        /// By sender name.
        /// </summary>
        CreatorName,
        /// <summary>
        /// By tag.
        /// </summary>
        Tag,
        // Members the site uses that this version lacked (appended).
        ImmutableId
    }
}
