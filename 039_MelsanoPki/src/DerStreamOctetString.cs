using System;
using System.IO;
using BC = Org.BouncyCastle;

namespace Melsano.Pki {
    /// <summary>
    /// A DER Octet String that takes another stream as input. This is only allowed
    /// because we do not persist this object to any stream or buffer.
    /// </summary>
    internal class DerStreamOctetString : BC.Asn1.DerOctetString {
        private readonly MemoryStream stream;
        
        public DerStreamOctetString(
				MemoryStream stream
			) : base(new byte[1]) {
            this.stream = stream;
        }

		internal override void Encode(
				BC.Asn1.DerOutputStream output
			) {
			// Rewinds so every encoding writes the whole stream, even after a previous Encode.
			stream.Position = 0;
			output.WriteByte(BC.Asn1.Asn1Tags.OctetString);
			// Length is written before the content, from the full stream length regardless of
			// position.
			Melsano.Pki.Extensions.WriteLength(output, stream.Length);
			byte[] buffer = new byte[10240];
			int read = 0;
			while ((read = stream.Read(buffer, 0, buffer.Length)) > 0) {
				output.Write(buffer, 0, read);
			}
        }
    }
}
