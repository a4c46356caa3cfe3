using System.Collections.Generic;

namespace Melsano.Amplia.Api.Keys
{
    /// <summary>
    /// Check PinResult before reading Plaintexts.
    /// </summary>
    public class DecryptBatchResponse
    {
        /// <summary>
        /// Reports whether the PIN was accepted.
        /// </summary>
        public PinResult PinResult { get; set; }

        /// <summary>
        /// The ordered list of decrypted plaintexts, or null/empty if a PIN was required but not correctly supplied.
        /// </summary>
        public List<byte[]> Plaintexts { get; set; }
    }
}
