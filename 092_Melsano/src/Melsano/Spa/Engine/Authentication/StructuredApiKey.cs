/*
 * Represents an API key as a Guid, a byte suffix and an optional text tag, and converts it to and
 * from a string. Encode writes "tag|" (only when a tag is set), then lowercase hex of the Guid's
 * 16 bytes followed by SubKey. TryParse reverses that layout and requires at least one SubKey
 * byte.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Melsano.Spa.Engine.Authentication
{
    public class StructuredApiKey
    {
        private const int GuidLength = 16;

        public Guid Id { get; private set; }
        public byte[] SubKey { get; private set; }
        public string Tag { get; private set; }

        public StructuredApiKey( Guid id, byte[] subKey, string tag = null )
        {
            this.Id = id;
            this.SubKey = subKey;
            this.Tag = tag;
        }

        public string Encode()
        {
            return ( string.IsNullOrEmpty( this.Tag ) ? "" : this.Tag + "|" )
                + string.Join( "", this.Id.ToByteArray().Concat( this.SubKey ).Select( b => b.ToString( "x2" ) ) );
        }

        public static bool TryParse( string encodedKey, out StructuredApiKey structuredKey )
        {
            // Null input throws, while malformed text returns false.
            if ( encodedKey == null )
                throw new ArgumentNullException( nameof( encodedKey ) );

            // The greedy group takes the tag up to the last '|', so a tag may itself contain '|'.
            var match = Regex.Match( encodedKey.Trim(), @"^(?:(.*)\|)?((?:[A-Fa-f0-9]{2})+)$" );
            if ( !match.Success )
            {
                structuredKey = null;
                return false;
            }

            // With no tag this is an empty string, not null; Encode treats both the same.
            var tag = match.Groups[1].Value;
            var hexStr = match.Groups[2].Value;
            // Example: 40 hex chars give 20 bytes, so subKeyLength is 4; exactly 32 chars give 0
            // and are rejected.
            var subKeyLength = hexStr.Length / 2 - GuidLength;
            if (subKeyLength <= 0)
            {
                structuredKey = null;
                return false;
            }

            var guidBytes = new byte[GuidLength];
            var subKey = new byte[ subKeyLength ];

            int i = 0;
            for (int g = 0; g < GuidLength; g++)
            {
                guidBytes[g] = Convert.ToByte( hexStr.Substring( i, 2 ), GuidLength );
                i += 2;
            }
            for ( int s = 0; s < subKeyLength; s++ )
            {
                subKey[s] = Convert.ToByte( hexStr.Substring( i, 2 ), GuidLength );
                i += 2;
            }

            structuredKey = new StructuredApiKey( new Guid( guidBytes ), subKey, tag );
            return true;
        }
    }
}
