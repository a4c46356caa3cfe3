/*
 * Bridges BouncyCastle, .NET and iTextSharp types used across the library. ASN.1 times become
 * DateTimeOffset values, big integers move between the two libraries' byte orders, and RSA keys
 * move between BouncyCastle and RSAParameters. CRL reason codes become RevocationReasons values.
 * ImportParametersNormalize first tries a plain RSA import; only on a CryptographicException does
 * it rebuild the parameters through getNormalizeBitLengthParameters, which pads or trims each
 * component with adjustBitLength and its two helpers. WriteLength emits a DER length header onto
 * any Stream. The methods keep no state, so they can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using iTextSharp.text;
using BC = Org.BouncyCastle;

namespace Melsano.Pki
{
	internal static class Extensions
	{
		public static bool IsExpired(this Certificate certificate)
		{
			// A time strictly later than ValidityEnd counts as expired, so a certificate is still
			// valid at the exact instant its validity ends.
			return PkiTimeProvider.Now > certificate.ValidityEnd;
		}

		public static DateTimeOffset ToDateTimeOffset(this Time time)
		{
			var asn1Object = time.ToAsn1Object();
			// A Time holds either UTCTime or GeneralizedTime, so anything that is not UTCTime is
			// GeneralizedTime.
			return asn1Object is Asn1UtcTime ? ((Asn1UtcTime)asn1Object).ToDateTimeOffset() : ((Asn1GeneralizedTime)asn1Object).ToDateTimeOffset();
		}

		public static DateTimeOffset ToDateTimeOffset(this BC.Asn1.Cms.Time time)
		{
			var asn1Object = time.ToAsn1Object();
			// Same UTCTime or GeneralizedTime dispatch as the X.509 Time overload, applied to the
			// CMS Time type.
			return asn1Object is Asn1UtcTime ? ((Asn1UtcTime)asn1Object).ToDateTimeOffset() : ((Asn1GeneralizedTime)asn1Object).ToDateTimeOffset();
		}

		public static DateTimeOffset ToDateTimeOffset(this Asn1GeneralizedTime time)
		{
			// The parsed DateTime is marked as UTC so the DateTimeOffset gets offset zero instead
			// of the machine's local offset.
			return new DateTimeOffset(DateTime.SpecifyKind(time.ToDateTime(), DateTimeKind.Utc));
		}

		public static DateTimeOffset ToDateTimeOffset(this Asn1UtcTime time)
		{
			// The adjusted form expands UTCTime's two-digit year into a full year before
			// conversion.
			return new DateTimeOffset(time.ToAdjustedDateTime());
		}

		public static bool ByteArraySequenceEqual(byte[] first, byte[] second)
		{
			return K.ByteArraySequenceEqual(first, second);
		}

		public static Time ToBCTime(this DateTimeOffset dateTimeOffset)
		{
			// Passing the UTC DateTime folds the offset in, so the encoded time is the same
			// instant whatever the source offset was.
			return new Time(dateTimeOffset.UtcDateTime);
		}

		public static string ToXmlDateTime(this DateTimeOffset dateTimeOffset)
		{
			// Converting to UTC first means two offsets of the same instant produce identical
			// text.
			return dateTimeOffset.UtcDateTime.ToString(t.A(1625973486)) + t.A(1626049984);
		}

		public static BigInteger ToNetBigInteger(this DerInteger value)
		{
			return value.Value.ToNetBigInteger();
		}

		/// <summary>
		/// BouncyCastle emits big-endian two's-complement bytes, while System.Numerics.BigInteger
		/// reads little-endian two's complement, so reversing the array keeps both value and sign.
		/// Example: 255 comes out as 00 FF and is reversed to FF 00, which reads back as 255
		/// because the zero byte keeps it positive.
		/// </summary>
		public static BigInteger ToNetBigInteger(this BC.Math.BigInteger value)
		{
			var bytes = value.ToByteArray();
			Array.Reverse(bytes);
			return new BigInteger(bytes);
		}

		/// <summary>
		/// Inverse of ToNetBigInteger: .NET gives little-endian two's complement, which is reversed
		/// to the big-endian form the BouncyCastle constructor reads, so negatives survive; -1 is
		/// FF either way.
		/// </summary>
		public static BC.Math.BigInteger ToBCBigInteger(this BigInteger value)
		{
			var bytes = value.ToByteArray();
			Array.Reverse(bytes);
			return new BC.Math.BigInteger(bytes);
		}

		public static DerInteger ToDerInteger(this BigInteger value)
		{
			// Goes through ToBCBigInteger, so a negative value stays negative in the DER INTEGER.
			return new DerInteger(value.ToBCBigInteger());
		}

		public static RSAParameters ToRSAParameters(this RsaPrivateCrtKeyParameters privateKey)
		{
			var rsaParams = new RSAParameters();
			// ToByteArrayUnsigned drops the leading sign byte that a signed encoding adds when the
			// top bit is set, giving the unsigned big-endian bytes RSAParameters uses.
			rsaParams.Modulus = privateKey.Modulus.ToByteArrayUnsigned();
			rsaParams.Exponent = privateKey.PublicExponent.ToByteArrayUnsigned();

			// Private components are filled only when the key reports itself private; otherwise
			// the result holds just the modulus and public exponent.
			if (privateKey.IsPrivate)
			{
				rsaParams.D = privateKey.Exponent.ToByteArrayUnsigned();
				rsaParams.DP = privateKey.DP.ToByteArrayUnsigned();
				rsaParams.DQ = privateKey.DQ.ToByteArrayUnsigned();
				rsaParams.InverseQ = privateKey.QInv.ToByteArrayUnsigned();
				rsaParams.P = privateKey.P.ToByteArrayUnsigned();
				rsaParams.Q = privateKey.Q.ToByteArrayUnsigned();
			}

			return rsaParams;
		}

		/// <summary>
		/// Imports RSA parameters, adapting bit lengths to the RSA machine requirements.
		/// </summary>
		public static void ImportParametersNormalize(this RSA rsa, RSAParameters rsaParams)
		{
			if (rsa == null) throw new ArgumentNullException(nameof(rsa));

			// Adapt Windows XP operation
			try
			{
				// Exceptions from this first attempt that are not CryptographicException are not
				// caught and reach the caller unchanged.
				rsa.ImportParameters(rsaParams);
			}
			catch (CryptographicException)
			{
				// Could be a AnyCPU application trying to load a 64 bit internal key token inside a
				// CSP of 32 bits (when Windows XP operating system). In this case, try to adapt operation.
				try
				{
					var normalizedParams = getNormalizeBitLengthParameters(rsaParams);

					// Success with the normalized copy is logged and ends the method; the caller's
					// rsaParams struct is not modified.
					rsa.ImportParameters(normalizedParams);
					Logger.Info(t.A(1625973501));
					return;
				}
				catch (Exception exc2)
				{
					// A failure of the retry is only logged here; its own exception does not reach
					// the caller.
					Logger.Warning(exc2, t.A(1625973284));
				}
				// throw original exception, as it is probably more helpful
				throw;
			}
		}

		/// <summary>
		/// Rebuilds every component at a fixed width: modulus and D at the modulus length rounded
		/// up to even, and the five prime-sized values at half of that. adjustDesc records which
		/// component is in progress so the wrapping InvalidOperationException can name it. A null
		/// component also fails inside adjustBitLength and is wrapped the same way.
		/// </summary>
		private static RSAParameters getNormalizeBitLengthParameters(RSAParameters pkParams)
		{
			string adjustDesc = null;
			if (pkParams.D == null) return pkParams; // Only normalize for private keys

			// Example: a 129-byte modulus gives modulusSize 130 and primeSize 65. A 256-byte
			// modulus gives 256 and 128, so a 129-byte P with a leading zero is trimmed to 128 and
			// a 255-byte D is padded to 256.
			int modulusSize = ((pkParams.Modulus.Length % 2 == 0) ? pkParams.Modulus.Length : (pkParams.Modulus.Length + 1));
			int primeSize = modulusSize / 2;

			try
			{
				RSAParameters newPkParams = new RSAParameters();
				// Exponent does not need adjustment
				newPkParams.Exponent = pkParams.Exponent;

				// Modulus
				adjustDesc = t.A(1625973261);
				newPkParams.Modulus = adjustBitLength(pkParams.Modulus, modulusSize);

				// D
				adjustDesc = t.A(1625973279);
				newPkParams.D = adjustBitLength(pkParams.D, modulusSize);

				// P
				adjustDesc = t.A(1625973351);
				newPkParams.P = adjustBitLength(pkParams.P, primeSize);

				// Q
				adjustDesc = t.A(1625973359);
				newPkParams.Q = adjustBitLength(pkParams.Q, primeSize);

				// DP
				adjustDesc = t.A(1625973367);
				newPkParams.DP = adjustBitLength(pkParams.DP, primeSize);

				// DQ
				adjustDesc = t.A(1625973372);
				newPkParams.DQ = adjustBitLength(pkParams.DQ, primeSize);

				// InverseQ
				adjustDesc = t.A(1625973317);
				newPkParams.InverseQ = adjustBitLength(pkParams.InverseQ, primeSize);

				return newPkParams;
			}
			catch(Exception exc)
			{
				throw new InvalidOperationException(t.A(1625973332) + adjustDesc + t.A(1625973683), exc);
			}
		}

		/// <summary>
		/// The result is exactly bytesLength long or an exception is thrown; the input array itself
		/// comes back when no change is needed.
		/// </summary>
		private static byte[] adjustBitLength(byte[] bytes, int bytesLength)
		{
			if (bytes.Length > bytesLength)
			{
				// byte array is larger than allowed. Try to remove zeroed bytes to the left.
				return trimZeroBytesLeft(bytes, bytesLength);
			}
			else if (bytes.Length < bytesLength)
			{
				// byte array is smaller than allowed. Try to pad the array with zeroed bytes to the left.
				return padZeroBytesLeft(bytes, bytesLength);
			}
			else
			{
				// Leave untouched.
				return bytes;
			}
		}

		/// <summary>
		/// Only zero bytes may be dropped, since removing a nonzero byte would change the number.
		/// Example: 00 00 A1 B2 trimmed to length 2 becomes A1 B2, while 01 00 A1 B2 throws.
		/// </summary>
		private static byte[] trimZeroBytesLeft(byte[] bytes, int length)
		{
			if (bytes == null) throw new ArgumentNullException(nameof(bytes));
			if (bytes.Length <= length) return bytes;

			int adjLength = bytes.Length - length;
			for (int i = 0; i < adjLength; i++)
			{
				if (bytes[i] != 0) throw new InvalidOperationException(t.A(1625973658));
			}

			return bytes.Skip(adjLength).ToArray();
		}

		private static byte[] padZeroBytesLeft(byte[] bytes, int length)
		{
			if (bytes == null) throw new ArgumentNullException(nameof(bytes));
			if (bytes.Length >= length) return bytes;

			// Example: A1 padded to length 3 becomes 00 00 A1, the same unsigned big-endian value.
			return new byte[length - bytes.Length].Concat(bytes).ToArray();
		}

		/// <summary>
		/// Each flag present adds one entry, in the fixed order of the checks below. The Unused bit
		/// has no mapping, so flags holding only that bit give an empty list.
		/// </summary>
		public static List<RevocationReasons> ToRevocationReasonList(this ReasonFlags reasonFlags)
		{
			var enumReasons = new List<RevocationReasons>();

			if ((reasonFlags.IntValue & ReasonFlags.KeyCompromise) != 0) enumReasons.Add(RevocationReasons.KeyCompromise);
			if ((reasonFlags.IntValue & ReasonFlags.CACompromise) != 0) enumReasons.Add(RevocationReasons.CACompromise);
			if ((reasonFlags.IntValue & ReasonFlags.AffiliationChanged) != 0) enumReasons.Add(RevocationReasons.AffiliationChanged);
			if ((reasonFlags.IntValue & ReasonFlags.Superseded) != 0) enumReasons.Add(RevocationReasons.Superseded);
			if ((reasonFlags.IntValue & ReasonFlags.CessationOfOperation) != 0) enumReasons.Add(RevocationReasons.CessationOfOperation);
			if ((reasonFlags.IntValue & ReasonFlags.CertificateHold) != 0) enumReasons.Add(RevocationReasons.CertificateHold);
			if ((reasonFlags.IntValue & ReasonFlags.PrivilegeWithdrawn) != 0) enumReasons.Add(RevocationReasons.PrivilegeWithdrawn);
			if ((reasonFlags.IntValue & ReasonFlags.AACompromise) != 0) enumReasons.Add(RevocationReasons.AACompromise);

			return enumReasons;
		}

		public static RevocationReasons ToRevocationReason(this CrlReason reason)
		{
			// CrlReason values are compared one by one; any value outside the ten listed codes
			// throws with that value appended to the message.
			if (reason.Value.Equals(CrlReason.Unspecified)) return RevocationReasons.Unspecified;
			if (reason.Value.Equals(CrlReason.KeyCompromise)) return RevocationReasons.KeyCompromise;
			if (reason.Value.Equals(CrlReason.CACompromise)) return RevocationReasons.CACompromise;
			if (reason.Value.Equals(CrlReason.AffiliationChanged)) return RevocationReasons.AffiliationChanged;
			if (reason.Value.Equals(CrlReason.Superseded)) return RevocationReasons.Superseded;
			if (reason.Value.Equals(CrlReason.CessationOfOperation)) return RevocationReasons.CessationOfOperation;
			if (reason.Value.Equals(CrlReason.CertificateHold)) return RevocationReasons.CertificateHold;
			if (reason.Value.Equals(CrlReason.RemoveFromCrl)) return RevocationReasons.RemoveFromCRL;
			if (reason.Value.Equals(CrlReason.PrivilegeWithdrawn)) return RevocationReasons.PrivilegeWithdrawn;
			if (reason.Value.Equals(CrlReason.AACompromise)) return RevocationReasons.AACompromise;

			throw new Exception(t.A(1625973707) + reason.Value);
		}

        /// <summary>
        /// Writes a DER length.
        /// 
        /// DER Lengths:
        /// - Bit 8: indicates if short or long form. 0: short form, 1: long form.
        /// - Bits 1-7: if short form, contains length, otherwise contains number of subsequent
        ///   octets in length field
        /// </summary>
        /// <param name="outputStream">The data output stream.</param>
        /// <param name="length">The length value to be written.</param>
		public static void WriteLength(this System.IO.Stream outputStream, long length)
		{
            // Example: 300 needs two bytes, so the output is 82 01 2C, that is 0x80 | 2, then 300
            // >> 8 = 1, then the low byte 0x2C. 127 still fits the short form as the single byte
            // 7F.
            if (length > 127)
            {
                // More than 127 bytes.
                int bufferLength = 1;
                uint i = (uint) length;
                // Counts how many bytes the value occupies by shifting out one byte per loop; the
                // count starts at 1 because a length above 127 needs at least one byte.
                while ((i >>= 8) != 0)
                {
                    bufferLength++;
                }

                // Push long form and size to be followed.
                outputStream.WriteByte((byte)(bufferLength | 128));

                // Write out all bytes which follow.
                for (int shiftBy = (bufferLength - 1)*8; shiftBy >= 0; shiftBy -= 8)
                {
                    outputStream.WriteByte((byte) (length >> shiftBy));
                }
            }
            else
            {
                // Short form.
                outputStream.WriteByte((byte) length);
            }
		}

		public static BC.Crypto.AsymmetricKeyParameter ToBC(this RSAParameters searExternalParameters)
		{
			// Builds a public key only (false marks it non-private), so any private fields in the
			// parameters are ignored; the sign argument 1 reads the big-endian bytes as unsigned.
			return new BC.Crypto.Parameters.RsaKeyParameters(
				false,
				new BC.Math.BigInteger(1, searExternalParameters.Modulus),
				new BC.Math.BigInteger(1, searExternalParameters.Exponent));
		}

        public static BC.Crypto.AsymmetricKeyParameter ToBC(this PublicKey pk)
        {
            // The key must be an RSACryptoServiceProvider: any other type makes the as-cast null
            // and the call throws. Only the public parameters are exported.
            return (pk.Key as RSACryptoServiceProvider).ExportParameters(false).ToBC();
        }

        public static bool HasSameSize(this Rectangle self, Rectangle rect)
        {
            if (rect == null) return false;
            // All four edges and the rotation must match, so two rectangles of equal width and
            // height at different positions return false.
            return (self.Left == rect.Left)
                && (self.Bottom == rect.Bottom)
                && (self.Right == rect.Right)
                && (self.Top == rect.Top)
                && (self.Rotation == rect.Rotation);
        }

        public static string GetValue(this Oid oid)
        {
            if (!String.IsNullOrEmpty(oid.Value)) return oid.Value;

            // With no dotted value, the OID is resolved from its friendly name across all groups;
            // Oid.FromFriendlyName throws a CryptographicException when the name is unknown.
            return Oid.FromFriendlyName(oid.FriendlyName, OidGroup.All).Value;
        }
    }
}
