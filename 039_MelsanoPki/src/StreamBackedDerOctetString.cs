using System.IO;
using Org.BouncyCastle.Asn1;

namespace Melsano.Pki {
	/// <summary>
	/// An OCTET STRING whose content is read from a stream (the content to sign).
	/// </summary>
	internal class StreamBackedDerOctetString : DerOctetString {
		public StreamBackedDerOctetString(Stream stream) : base(InternalUtil.ReadStreamToEnd(stream)) {
		}
	}
}
