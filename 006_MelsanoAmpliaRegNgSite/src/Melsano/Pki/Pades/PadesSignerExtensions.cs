namespace Melsano.Pki.Pades
{
    /// <summary>
    /// Provides methods to handle PadeSigner operations
    /// </summary>
    public static class PadesSignerExtensions
    {
        /// <summary>
        /// Returns a DigestAlgorithmAndDigestValue used to sign out of band the pades document
        /// </summary>
        public static DigestAlgorithmAndValue GetToSignHash(this PadesSigner signer, out byte[] transferData)
        {
            // The digest algorithm comes from the signature algorithm the signer picked. The
            // out-of-band signature must therefore use that same algorithm. transferData is passed
            // out unchanged from GetToSignBytes.
            var toSignBytes = signer.GetToSignBytes(out var signatureAlgorithm, out transferData);
            var hash = signatureAlgorithm.DigestAlgorithm.ComputeHash(toSignBytes);
            return new DigestAlgorithmAndValue(signatureAlgorithm.DigestAlgorithm, hash);
        }
    }
}
