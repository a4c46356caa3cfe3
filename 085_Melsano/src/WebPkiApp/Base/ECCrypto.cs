/*
 * Performs an ephemeral ECDH key agreement on the P-256 curve with BouncyCastle. ECCreateSecret
 * takes the peer's public key as a bare X coordinate, rebuilds it as a compressed point, generates
 * a fresh key pair from the shared SecureRandom, and computes the shared secret. It returns the
 * ephemeral public key as X followed by Y, each left-padded to the field size, together with a
 * hash of the padded secret, so both sides hash equal-length input.
 */
using System;
using System.Linq;
using System.IO;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Asn1.Nist;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Crypto.Agreement;

namespace Melsano.WebPkiApp.Base
{
    public static class ECCrypto
    {
        private static SecureRandom secureRandom = new SecureRandom();

        private static DerObjectIdentifier ecP256Oid = SecObjectIdentifiers.SecP256r1;

        private static X9ECParameters ecP256 = NistNamedCurves.GetByOid(ecP256Oid);

        private static ECDomainParameters ecSpec = new ECDomainParameters(ecP256.Curve, ecP256.G, ecP256.N, ecP256.H, ecP256.GetSeed());

        /// <summary>
        /// For P-256 the field size is 256 bits, so (256 + 7) / 8 gives 32 bytes per coordinate.
        /// </summary>
        private static int fieldBytesLength = (ecSpec.Curve.FieldSize + 7) / 8;

        public static ECPublicAndSecret ECCreateSecret(byte[] publicX)
        {
            // The 0x03 prefix selects the point whose Y is odd, so the peer's key is only
            // recovered if its Y is odd; a publicX other than 32 bytes fails to decode.
            ECPublicKeyParameters serverPublicKey = new ECPublicKeyParameters("ECDH", ecSpec.Curve.DecodePoint(toCompressed(publicX)), ecP256Oid);

            ECKeyPairGenerator kpg = new ECKeyPairGenerator("ECDH");
            kpg.Init(new ECKeyGenerationParameters(ecSpec, secureRandom));

            var ephemeralKeyPair = kpg.GenerateKeyPair();

            ECDHBasicAgreement agreement = new ECDHBasicAgreement();
            agreement.Init(ephemeralKeyPair.Private);
            // The raw secret is the X coordinate of the shared point; ToByteArrayUnsigned drops
            // leading zero bytes, so it is padded back to 32 before hashing.
            Org.BouncyCastle.Math.BigInteger secret = agreement.CalculateAgreement(serverPublicKey);

            if (!(ephemeralKeyPair.Public is ECPublicKeyParameters))
            {
                throw new ArgumentException("Generated key is not an EC public key");
            }
            ECPublicKeyParameters ephemeralPublic = (ECPublicKeyParameters)ephemeralKeyPair.Public;
            
            return new ECPublicAndSecret
            {
                EncodedXY = encodeXY(ephemeralPublic),
                Secret = Pki.DigestAlgorithm.SHA256.ComputeHash(leftZerosPadded(secret.ToByteArrayUnsigned()))
            };
        }

        private static byte[] toCompressed(byte[] publicX)
        {
            return new byte[] { 3 }.Concat(publicX).ToArray();
        }

        private static byte[] encodeXY(ECPublicKeyParameters pkey)
        {
            // Both coordinates are padded to 32 bytes, giving a 64-byte uncompressed X then Y
            // encoding with no prefix byte.
            byte[] xb = leftZerosPadded(pkey.Q.AffineXCoord.ToBigInteger().ToByteArrayUnsigned());
            byte[] yb = leftZerosPadded(pkey.Q.AffineYCoord.ToBigInteger().ToByteArrayUnsigned());
            using (MemoryStream ms = new MemoryStream())
            {
                ms.Write(xb, 0, xb.Length);
                ms.Write(yb, 0, yb.Length);
                return ms.ToArray();
            }
        }

        private static byte[] leftZerosPadded(byte[] b)
        {
            // Throws when a value needs more than 32 bytes, which cannot fit a field element.
            if (b.Length > fieldBytesLength)
            {
                throw new Org.BouncyCastle.Security.InvalidParameterException("Point coordinate is grater than field size");
            }

            // Prepends zeros to reach 32 bytes, e.g. a 31-byte value gains one leading zero byte.
            return new byte[fieldBytesLength - b.Length].Concat(b).ToArray();


        }
    }
}
