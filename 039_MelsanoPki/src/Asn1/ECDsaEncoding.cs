using System;
using System.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Math;

namespace Melsano.Pki.Asn1
{
	/// <summary>
	/// Utility class for signature encoding for ECDSA.
	/// </summary>
	public static class ECDsaEncoding
	{
		/// <summary>
		/// Decodes a DER encoded ECDSA signature as specified in RFC 3279 and returns the corresponding signature in IEEE P1363 format (used in .NET).
		/// </summary>
		/// <param name="berSignature">The DER encoded signature.</param>
		/// <param name="qLength">The length (in bytes) of the Q parameter of the signing key.</param>
		/// <returns></returns>
		public static byte[] DecodeX509Signature(byte[] berSignature, int qLength)
		{
			var asn1Obj = Asn1Object.FromByteArray(berSignature);
			var seq = Asn1Sequence.GetInstance(asn1Obj);
			if (seq.Count != 2) {
				throw new FormatException(string.Format("The sequence has a weird number of values: {0}", seq.Count));
			}

			var r = DerInteger.GetInstance(seq[0]);
			var s = DerInteger.GetInstance(seq[1]);

			// Left-pads with zeros to qLength and drops any DER sign byte. For example, with
			// qLength 32, a 33-byte DER r with a leading 0x00 becomes 32 bytes, so the output is
			// always 2 * qLength bytes.
			var rbytes = X9IntegerConverter.IntegerToBytes(r.Value, qLength);
			var sbytes = X9IntegerConverter.IntegerToBytes(s.Value, qLength);

			return rbytes.Concat(sbytes).ToArray();
		}

		/// <summary>
		/// Or fail returning false
		/// </summary>
		public static bool TryDecodeX509Signature(byte[] berSignature, int qLength, out byte[] netSignature)
		{
			try {
				netSignature = DecodeX509Signature(berSignature, qLength);
				return true;
			} catch (Exception ex) {
				// Any parse failure is logged and reported as false, with netSignature set to
				// null, instead of throwing.
				Logger.Warning(ex, "Failed to decode a buggy ECDSA signature");
				netSignature = null;
				return false;
			}
		}

		/// <summary>
		/// Gets the length (in bytes) of the Q parameter of the signing key, given its bit size
		/// </summary>
		/// <param name="keyBitSize"></param>
		/// <returns></returns>
		public static int GetFieldLength(int keyBitSize)
		{
			// Rounds up to whole bytes: 256 bits gives 32 and 521 bits gives 66.
			return (keyBitSize + 7) / 8;
		}

		/// <summary>
		/// Encodes an ECDSA signature in IEEE P1363 format (used in .NET) as a DER string as described in RFC 3279.
		/// </summary>
		/// <param name="netSignature">The signature in IEEE P1363 format.</param>
		public static byte[] EncodeX509Signature(byte[] netSignature)
		{
			if (netSignature == null) {
				throw new ArgumentNullException("netSignature");
			}

			if (netSignature.Length % 2 != 0) {
				throw new ArgumentException(string.Format("The signature array in the NET format must have even length: {0}", netSignature.Length), "netSignature");
			}

			// The halves have equal length: a 64-byte signature gives 32-byte r and s.
			int qLen = netSignature.Length / 2;

			// the first half is r and the second half s

			var r = new BigInteger(1, netSignature.Take(qLen).ToArray());
			var s = new BigInteger(1, netSignature.Skip(qLen).ToArray());

			var seq = new DerSequence(new DerInteger(r), new DerInteger(s));

			return seq.GetDerEncoded();
		}
	}
}
