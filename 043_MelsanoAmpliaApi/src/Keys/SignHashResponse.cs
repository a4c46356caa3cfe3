namespace Melsano.Amplia.Api.Keys
{
    /// <summary>
    /// A response for retrieving the signature of a user-informed hash.
    /// </summary>
    /// <remarks>Depending on the key store used, the response is either in PKCS#1 or PKCS#7 format.</remarks>
    public class SignHashResponse
    {
        /// <summary>
        /// Check PinResult before using Signature.
        /// </summary>
        public PinResult PinResult { get; set; }
        public byte[] Signature { get; set; }
    }
}
