/*
 * Holds a digest and its algorithm. HexValue reads and writes the same bytes as an uppercase hex
 * string with no separators.
 */
using System;
using System.Linq;

namespace Melsano.BStamper.Api
{
    public class HashModel
    {
        private byte[] digest;

        public byte[] Digest
        {
            get => digest;
            set => digest = value;
        }
        public DigestAlgorithms Algorithm { get; set; }

        public string HexValue
        {
            get => BitConverter.ToString(digest).Replace("-", "");
            // Parses two hex digits per byte, so "0aFF" becomes {0x0A, 0xFF}. The input must have
            // an even digit count, and Digest must be set before HexValue is read.
            set => digest = Enumerable.Range(0, value.Length)
                .Where(x => x % 2 == 0)
                .Select(x => Convert.ToByte(value.Substring(x, 2), 16))
                .ToArray();
        }
    }
}
