namespace Melsano.CrossAuthenticator.Models
{
    /// <summary>
    /// The current hashing algorithms supported.
    /// </summary>
    public enum Algorithms
    {
        /// <summary>
        /// no/unknown algorithm
        /// </summary>
        None = 0,

        /// <summary>
        /// Secure Hash Algorithm 1
        /// </summary>
        Sha1 = 1,

        /// <summary>
        /// Secure Hash Algorithm 256
        /// </summary>
        Sha256 = 2,

        /// <summary>
        /// Secure Hash Algorithm 512
        /// </summary>
        Sha512 = 3
    }
}
