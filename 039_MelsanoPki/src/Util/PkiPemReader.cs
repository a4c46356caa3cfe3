/*
 * Reads one PEM object through the base reader and turns it into BouncyCastle private key objects.
 * Legacy OpenSSL encryption, marked by the Proc-Type and DEK-Info headers, is removed first using
 * the password finder. The label prefix before "PRIVATE KEY" then picks the parser. RSA, DSA and
 * EC give a public/private key pair, while encrypted and plain PKCS#8 give only the private key
 * parameter. Any label not ending in "PRIVATE KEY" raises FormatException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using BCPem = Org.BouncyCastle.Utilities.IO.Pem;
using BCSecurity = Org.BouncyCastle.Security;
using BCOpenSsl = Org.BouncyCastle.OpenSsl;
using BCEncoders = Org.BouncyCastle.Utilities.Encoders;
using BCAsn1 = Org.BouncyCastle.Asn1;
using BCCrypto = Org.BouncyCastle.Crypto;
using BCCGenerators = Org.BouncyCastle.Crypto.Generators;
using BCCParams = Org.BouncyCastle.Crypto.Parameters;
using BCAsn1Sec = Org.BouncyCastle.Asn1.Sec;
using BCAsn1Pkcs = Org.BouncyCastle.Asn1.Pkcs;
using BCAsn1X9 = Org.BouncyCastle.Asn1.X9;
using BCAsn1X509 = Org.BouncyCastle.Asn1.X509;

namespace Melsano.Pki.Util
{
	internal class PkiPemReader : BasePkiPemReader
	{
		private readonly BCOpenSsl.IPasswordFinder passwordFinder;

		public PkiPemReader(TextReader reader, BCOpenSsl.IPasswordFinder passwordFinder)
			: base(reader)
		{
			this.passwordFinder = passwordFinder;
		}

		public object ReadObject()
		{
			BCPem.PemObject obj = this.ReadPemObject();
			if (obj == null)
			{
				return null;
			}
			if (obj.Type.EndsWith("PRIVATE KEY"))
			{
				return readPrivateKey(obj);
			}
			throw new FormatException("Mismatched or unknown BEGIN clause: " + obj.Type);
		}

		private object readPrivateKey(BCPem.PemObject obj)
		{
			// Strips the 11 characters of "PRIVATE KEY" and trims the rest. For example, "RSA
			// PRIVATE KEY" gives "RSA", "ENCRYPTED PRIVATE KEY" gives "ENCRYPTED", and a bare
			// "PRIVATE KEY" gives "".
			string type = obj.Type.Substring(0, obj.Type.Length - 11).Trim();
			BCCrypto.AsymmetricKeyParameter pubSpec, privSpec;
			byte[] privateKeyBytes = obj.Content;
			Dictionary<string, string> headers = new Dictionary<string, string>();
			foreach (BCPem.PemHeader h in obj.Headers)
			{
				// If a header name repeats, the later value overwrites the earlier one.
				headers[h.Name] = h.Value;
			}
			// Only the exact value "4,ENCRYPTED" triggers decryption; any other Proc-Type value
			// leaves the bytes as read.
			if (headers.TryGetValue("Proc-Type", out string procType) && procType == "4,ENCRYPTED")
			{
				if (this.passwordFinder == null)
				{
					throw new BCSecurity.PasswordException("No password finder specified, but a password is required");
				}
				char[] password = this.passwordFinder.GetPassword();
				if (password == null)
				{
					throw new BCSecurity.PasswordException("Password is null, but a password is required");
				}
				if (!headers.TryGetValue("DEK-Info", out string s))
				{
					throw new BCOpenSsl.PemException("No DEK-Info header found, but missing information required for decryption");
				}
				// DEK-Info is read as "algorithm,hex IV". A value without a comma makes data[1]
				// throw here, outside the try below, so that exception is not wrapped.
				string[] data = s.Split(new char[] { ',' });
				string dekAlgName = data[0].Trim();
				byte[] iv = BCEncoders.Hex.Decode(data[1].Trim());
				// The false argument selects decryption; the decrypted bytes replace the PEM
				// content for the parsing below.
				privateKeyBytes = BCOpenSsl.PemUtilities.Crypt(false, privateKeyBytes, password, dekAlgName, iv);
			}
			try
			{
				BCAsn1.Asn1Sequence seq = BCAsn1.Asn1Sequence.GetInstance(privateKeyBytes);
				if (type == "RSA")
				{
					// A PKCS#1 RSA key has nine elements: version, modulus, public exponent,
					// private exponent, two primes, two CRT exponents and the coefficient.
					if (seq.Count != 9)
					{
						throw new BCOpenSsl.PemException("Malformed sequence in RSA private key");
					}
					BCAsn1Pkcs.RsaPrivateKeyStructure rsa = new BCAsn1Pkcs.RsaPrivateKeyStructure(seq);
					pubSpec = new BCCParams.RsaKeyParameters(false, rsa.Modulus, rsa.PublicExponent);
					privSpec = new BCCParams.RsaPrivateCrtKeyParameters(
						rsa.Modulus, rsa.PublicExponent, rsa.PrivateExponent, rsa.Prime1, rsa.Prime2, rsa.Exponent1, rsa.Exponent2, rsa.Coefficient);
				}
				else if (type == "DSA")
				{
					// The OpenSSL DSA layout is version, p, q, g, y and x, which is why the values
					// are read from indexes 1 to 5.
					if (seq.Count != 6)
					{
						throw new BCOpenSsl.PemException("Malformed sequence in DSA private key");
					}

					BCAsn1.DerInteger p = (BCAsn1.DerInteger)seq[1],
						q = (BCAsn1.DerInteger)seq[2],
						g = (BCAsn1.DerInteger)seq[3],
						y = (BCAsn1.DerInteger)seq[4],
						x = (BCAsn1.DerInteger)seq[5];

					BCCParams.DsaParameters dsaParams = new BCCParams.DsaParameters(p.Value, q.Value, g.Value);
					privSpec = new BCCParams.DsaPrivateKeyParameters(x.Value, dsaParams);
					pubSpec = new BCCParams.DsaPublicKeyParameters(y.Value, dsaParams);
				}
				else if (type == "EC")
				{
					BCAsn1Sec.ECPrivateKeyStructure pKey = new BCAsn1Sec.ECPrivateKeyStructure(seq);

					// java-bc uses the OID from the ECPrivateKeyStructure, but BC breaks ECNRParameter handling by using that OID
					// as specific to the algorithm
					BCAsn1X509.AlgorithmIdentifier ai = new BCAsn1X509.AlgorithmIdentifier(BCAsn1X9.X9ObjectIdentifiers.IdECPublicKey, pKey.GetParameters());
					BCAsn1Pkcs.PrivateKeyInfo pki = new BCAsn1Pkcs.PrivateKeyInfo(ai, pKey.ToAsn1Object());
					privSpec = BCSecurity.PrivateKeyFactory.CreateKey(pki);
					BCAsn1.DerBitString bits = pKey.GetPublicKey();
					// The embedded public key is optional; when it is missing, the public point is
					// computed from the private scalar.
					if (bits != null)
					{
						pubSpec = BCSecurity.PublicKeyFactory.CreateKey(new BCAsn1X509.SubjectPublicKeyInfo(ai, bits.GetBytes()));
					}
					else
					{
						pubSpec = BCCGenerators.ECKeyPairGenerator.GetCorrespondingPublicKey((BCCParams.ECPrivateKeyParameters)privSpec);
					}
				}
				else if (type == "ENCRYPTED")
				{
					// PKCS#8 EncryptedPrivateKeyInfo is decrypted with the password, and only the
					// private key parameter is returned, not a pair.
					char[] password = this.passwordFinder.GetPassword();
					if (password == null)
					{
						throw new BCSecurity.PasswordException("Password is null, but a password is required");
					}
					return BCSecurity.PrivateKeyFactory.DecryptKey(password, BCAsn1Pkcs.EncryptedPrivateKeyInfo.GetInstance(seq));
				}
				else if (type == "")
				{
					// PKCS#8:
					return BCSecurity.PrivateKeyFactory.CreateKey(BCAsn1Pkcs.PrivateKeyInfo.GetInstance(seq));
				}
				else
				{
					// This ArgumentException is caught below and rethrown as a PemException.
					throw new ArgumentException("Unknown key type '" + type, "type");
				}
				BCCrypto.AsymmetricKeyParameter pub = pubSpec;
				BCCrypto.AsymmetricKeyParameter priv = privSpec;
				return new BCCrypto.AsymmetricCipherKeyPair(pub, priv);
			}
			catch (IOException)
			{
				// Re-throw IOException
				throw;
			}
			catch (Exception ex)
			{
				// Every exception except IOException, including password and format errors raised
				// inside the try, becomes a PemException that carries the full text of the
				// original exception.
				throw new BCOpenSsl.PemException("problem creating " + type + " private key: " + ex.ToString());
			}
		}

	}
}
