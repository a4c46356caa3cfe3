/*
 * Wraps a .NET RSA object as an ISignatureCsp that signs and verifies with PKCS#1 v1.5 padding and
 * the digest algorithm fixed at construction. The key comes from raw parameters, from a public key
 * or from an existing RSA object. CanSign records whether a private key is expected to be present.
 */
using System.IO;
using System.Security.Cryptography;

namespace Melsano.Pki
{
	internal class CngRSASignatureCsp : ISignatureCsp
	{
		private DigestAlgorithm m_digestAlgorithm;
		private RSA m_csp;
		private bool m_canSign;

		internal CngRSASignatureCsp( DigestAlgorithm digestAlgorithm, RSAParameters parameters )
		{
			m_digestAlgorithm = digestAlgorithm;
			m_csp = RSA.Create();
			m_csp.ImportParameters( parameters );
			// Only parameters that carry the private exponent D can sign; public-only parameters
			// leave D null.
			m_canSign = parameters.D != null;
		}

		internal CngRSASignatureCsp( DigestAlgorithm digestAlgorithm, RSAPublicKey key )
		{
			m_digestAlgorithm = digestAlgorithm;
			m_csp = RSA.Create();
			m_csp.ImportParameters( key.RSAParameters );
			m_canSign = false;
		}

		/// <summary>
		/// Keeps the caller's RSA object itself rather than importing into a new one, so the two
		/// share it. CanSign is set true without checking for a private key.
		/// </summary>
		internal CngRSASignatureCsp( DigestAlgorithm digestAlgorithm, RSA csp )
		{
			m_digestAlgorithm = digestAlgorithm;
			m_csp = csp;
			m_canSign = true;
		}

		public bool CanSign
		{
			get { return m_canSign; }
		}

		public byte[] SignData( byte[] data )
		{
			return m_csp.SignData( data, m_digestAlgorithm.HashAlgorithmName, RSASignaturePadding.Pkcs1 );
		}

		public byte[] SignData( Stream stream )
		{
			return m_csp.SignData( stream, m_digestAlgorithm.HashAlgorithmName, RSASignaturePadding.Pkcs1 );
		}

		public byte[] SignData( byte[] data, int offset, int count )
		{
			return m_csp.SignData( data, offset, count, m_digestAlgorithm.HashAlgorithmName, RSASignaturePadding.Pkcs1 );
		}

		/// <summary>
		/// Expects a hash already computed with this instance's digest algorithm; passing the
		/// algorithm name lets the PKCS#1 signature embed the matching digest identifier.
		/// </summary>
		public byte[] SignHash( byte[] hash )
		{
			return m_csp.SignHash( hash, m_digestAlgorithm.HashAlgorithmName, RSASignaturePadding.Pkcs1 );
		}

		public bool VerifyData( byte[] data, byte[] signatureValue )
		{
			return m_csp.VerifyData( data, signatureValue, m_digestAlgorithm.HashAlgorithmName, RSASignaturePadding.Pkcs1 );
		}

		public bool VerifyHash( byte[] hash, byte[] signatureValue )
		{
			return m_csp.VerifyHash( hash, signatureValue, m_digestAlgorithm.HashAlgorithmName, RSASignaturePadding.Pkcs1 );
		}
	}
}
