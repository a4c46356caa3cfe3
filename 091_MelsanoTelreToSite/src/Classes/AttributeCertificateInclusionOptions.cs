namespace Melsano.TelreTo.Site.Classes
{
    /// <summary>
    /// Values run from least to most strict, and only Required makes a missing attribute
    /// certificate block completion of the signature.
    /// </summary>
    public enum AttributeCertificateInclusionOptions
    {
        /// <summary>
        /// Should not include attribute certificates in signature container.
        /// </summary>
        Disabled = 0,
        /// <summary>
        /// It is valid to include attribute certificates in signature container, but not an error if they are not found/retrieved.
        /// </summary>
        Optional = 1,
        /// <summary>
        /// It is valid to include attribute certificates in signature container, but generates a pertinent error/log if they are not found/retrieved.
        /// </summary>
        Recommended = 2,
        /// <summary>
        /// Signature can only be completed when it is possible to include attribute certificates in signature container.
        /// </summary>
        Required = 3
    }
}
