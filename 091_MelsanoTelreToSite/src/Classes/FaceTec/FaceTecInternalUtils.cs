using System;
using System.Linq;
using System.Text;

namespace Melsano.TelreTo.Site.Classes.FaceTec
{
    internal static class FaceTecInternalUtils
    {
        public static byte[] DecodePem(byte[] pem)
        {
            // Decodes as ASCII because PEM text is plain ASCII.
            return DecodePem(Encoding.ASCII.GetString(pem));
        }

        /// <summary>
        /// Extracts the Base64 section of the PEM file's contents and returns an array of bytes with decoded data.
        /// </summary>
        public static byte[] DecodePem(string pem)
        {
            // Splits on both CR and LF and drops empty entries, so CRLF, LF and blank lines all
            // work.
            var lines = pem.Split(new[] { '\r', '\n' },StringSplitOptions.RemoveEmptyEntries);
            // Drops the "-----BEGIN/END" marker lines. Any other non-Base64 line left here makes
            // FromBase64String throw FormatException.
            var pemBase64 = string.Join("", lines.Where(l => !l.StartsWith("---")));

            return Convert.FromBase64String(pemBase64);
        }
    }
}
