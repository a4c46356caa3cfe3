/*
 * Converts elliptic-curve curves, points and private keys between .NET and BouncyCastle types in
 * both directions. Named curves travel by OID, other prime curves by their explicit values, and
 * integers are read and written as unsigned big-endian bytes, padded to fixed widths where the
 * field or order size calls for it.
 */
using System;
using System.Security.Cryptography;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using BC = Org.BouncyCastle;

namespace Melsano.Pki
{
	/// <summary>
	/// Conversions of elliptic curve keys and parameters between .NET and BouncyCastle.
	/// </summary>
	internal static class EcConversions
	{
		public static ECDomainParameters ToBC(this ECCurve curve)
		{
			if (curve.IsNamed) {
				// A named curve may carry only a friendly name, whose OID is then resolved through
				// .NET; OIDs that BouncyCastle does not know are rejected.
				var oid = curve.Oid.Value ?? ECCurve.CreateFromFriendlyName(curve.Oid.FriendlyName).Oid.Value;
				X9ECParameters x9 = ECNamedCurveTable.GetByOid(new DerObjectIdentifier(oid));
				if (x9 == null) {
					throw new NotSupportedException("Unknown named curve " + oid);
				}
				return new ECDomainParameters(x9);
			}
			if (curve.IsPrime) {
				var bcCurve = new BC.Math.EC.FpCurve(big(curve.Prime), big(curve.A), big(curve.B), big(curve.Order), big(curve.Cofactor));
				return new ECDomainParameters(bcCurve, bcCurve.CreatePoint(big(curve.G.X), big(curve.G.Y)), big(curve.Order), big(curve.Cofactor), curve.Seed);
			}
			throw new NotSupportedException("Only named and prime curves are supported");
		}

		public static BC.Math.EC.ECPoint ToBC(this System.Security.Cryptography.ECPoint point, ECCurve curve)
		{
			// The curve's domain parameters are rebuilt on every call.
			return curve.ToBC().Curve.CreatePoint(big(point.X), big(point.Y));
		}

		public static System.Security.Cryptography.ECPoint ToNet(this BC.Math.EC.ECPoint point)
		{
			// Normalizing gives affine coordinates, which the X and Y fields need.
			var normalized = point.Normalize();
			return new System.Security.Cryptography.ECPoint() {
				X = normalized.AffineXCoord.GetEncoded(),
				Y = normalized.AffineYCoord.GetEncoded()
			};
		}

		/// <summary>
		/// The curve as explicit prime curve parameters.
		/// </summary>
		public static ECCurve ToNet(this ECDomainParameters parameters)
		{
			// Field size in bytes, rounded up: a 256-bit field gives (256 + 7) / 8 = 32, the width
			// A and B are padded to.
			var length = (parameters.Curve.FieldSize + 7) / 8;
			return new ECCurve() {
				CurveType = ECCurve.ECCurveType.PrimeShortWeierstrass,
				Prime = parameters.Curve.Field.Characteristic.ToByteArrayUnsigned(),
				A = Pad(parameters.Curve.A.ToBigInteger(), length),
				B = Pad(parameters.Curve.B.ToBigInteger(), length),
				G = parameters.G.ToNet(),
				Order = parameters.N.ToByteArrayUnsigned(),
				Cofactor = parameters.H.ToByteArrayUnsigned(),
				Seed = parameters.GetSeed()
			};
		}

		public static ECParameters ToNet(this ECPrivateKeyParameters key)
		{
			var parameters = key.Parameters;
			// A key that names its curve OID keeps the named curve; otherwise the explicit curve
			// parameters are written out.
			var curve = key.PublicKeyParamSet != null ? ECCurve.CreateFromValue(key.PublicKeyParamSet.Id) : parameters.ToNet();
			return new ECParameters() {
				Curve = curve,
				D = Pad(key.D, (parameters.N.BitLength + 7) / 8),
				Q = parameters.G.Multiply(key.D).ToNet()
			};
		}

		public static AsymmetricKeyParameter ToBCPrivateKey(this ECParameters parameters)
		{
			// Only D and the curve are used; the Q in the parameters is ignored.
			return new ECPrivateKeyParameters(big(parameters.D), parameters.Curve.ToBC());
		}

		private static BC.Math.BigInteger big(byte[] unsigned)
		{
			return new BC.Math.BigInteger(1, unsigned);
		}

		/// <summary>
		/// The unsigned big-endian bytes of value, left-padded with zeros to length.
		/// </summary>
		internal static byte[] Pad(BC.Math.BigInteger value, int length)
		{
			var bytes = value.ToByteArrayUnsigned();
			// Longer values are returned unchanged, not truncated; 0x01FF with length 4 becomes 00
			// 00 01 FF.
			if (bytes.Length >= length) {
				return bytes;
			}
			var padded = new byte[length];
			Buffer.BlockCopy(bytes, 0, padded, length - bytes.Length, bytes.Length);
			return padded;
		}
	}
}
