/*
 * Holds a binary value as raw bytes alongside a hex string, and formats both for display, showing
 * the bytes as Base64.
 */
using System;

namespace Melsano.BStamper.Api
{
    public class BinaryValue
    {
        public byte[] Base64 { get; set; }

        public String Hex { get; set; }

        public override string ToString()
        {
            // Null bytes are written out as the text "null", because Convert.ToBase64String
            // rejects null input.
            if (Base64 == null)
            {
                return String.Format("Base64: null; Hex: {0}", Hex);
            }
            else
            {
                return String.Format("Base64: {0}; Hex: {1}", Convert.ToBase64String(Base64), Hex);
            }
        }
    }
}
