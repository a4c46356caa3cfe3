namespace Melsano.Amplia.Api.Keys
{
    /// <summary>
    /// The digest algorithm used to sign the CSR.
    /// </summary>
    public class CsrInfo
    {
        public DigestAlgorithms DigestAlgorithm { get; set; }
            
        /// <summary>
        /// The subject of the CSR. May be null if omitted.
        /// </summary>
        public NameModel Subject { get; set; }
    }
}
