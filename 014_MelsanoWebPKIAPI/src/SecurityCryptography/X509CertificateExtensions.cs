/*
 * Reaches the CNG key behind a certificate's RSA or ECDSA private key. GetCngPrivateKey tries RSA
 * first and returns null when the key is not CNG-backed. HasCngKey checks HasPrivateKey before
 * asking for the key.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Melsano.Security.Cryptography.X509Certificates
{
	/// <summary>
	/// CNG private keys of store certificates (Windows only).
	/// </summary>
	public static class X509CertificateExtensions
	{
		public static bool HasCngKey(this X509Certificate2 certificate)
		{
			return certificate.HasPrivateKey && certificate.GetCngPrivateKey() != null;
		}

		public static CngKey GetCngPrivateKey(this X509Certificate2 certificate)
		{
			return (certificate.GetRSAPrivateKey() as System.Security.Cryptography.RSACng)?.Key
				?? (certificate.GetECDsaPrivateKey() as ECDsaCng)?.Key;
		}
	}
}
