namespace Melsano.BStamper.Api
{
    /// <summary>
    /// Submission body; each hash can arrive as Base64 bytes, hex text, or both.
    /// </summary>
    public class HashPostRequest
    {
        /// <summary>
        /// Sha-2 hash
        /// </summary>
        public BinaryValue SHA2 { get; set; }

        /// <summary>
        /// Sha-3 Hash
        /// </summary>
        public BinaryValue SHA3 { get; set; }
    }
}
