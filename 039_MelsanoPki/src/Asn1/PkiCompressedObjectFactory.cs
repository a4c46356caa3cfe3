/*
 * Checks that a DER buffer is a compressed PKI object and picks a class for its version. The
 * buffer must parse as a SEQUENCE of at least two elements, with an IA5String equal to Header
 * first and an INTEGER version second. Only version 1 is built, and it gets the whole sequence.
 */
using Org.BouncyCastle.Asn1;

namespace Melsano.Pki.Asn1
{
	internal class PkiCompressedObjectFactory
	{
		public const string Header = "LPKICOOB";

		/// <summary>
		/// Instantiates the correct implementation of IPkiCompressedObject based
		/// on the buffer's contents.
		/// </summary>
		/// <param name="asn1Obj"></param>
		/// <returns></returns>
		public static object GetInstance(byte[] asn1Obj)
		{
			Asn1Encodable decoded;
			try {
				decoded = Asn1Object.FromByteArray(asn1Obj);
			} catch (System.Exception ex) {
				throw new System.Exception(t.A(1625962106), ex);
			}

			if (!(decoded is Asn1Sequence)) {
				throw new System.Exception(t.A(1625962375));
			}
			var seq = (Asn1Sequence)decoded;
			if (seq.Count < 2) {
				throw new System.Exception(t.A(1625962454));
			}
			if (!(seq[0] is DerIA5String)) {
				throw new System.Exception(t.A(1625962344));
			}
			if (((DerIA5String)(seq[0])).GetString() != Header) {
				throw new System.Exception(t.A(1625960598));
			}
			// seq[1] is cast directly, so a second element that is not an INTEGER throws
			// InvalidCastException.
			var version = ((DerInteger)(seq[1])).Value.IntValue;

			switch (version) {
				case 1:
					return new PkiCompressedObjectV1(seq);
				default:
					throw new System.Exception(string.Format(t.A(1625960664), version));
			};
		}
	}
}
