using System.IO;

namespace Melsano.Spa.Engine.Services
{
	public interface ISymmetricEncryptor
	{
		void Encrypt(Stream inStream, byte[] key, Stream outStream);

		/// <summary>
		/// Being symmetric, decryption takes the same key bytes Encrypt used.
		/// </summary>
		void Decrypt(Stream inStream, byte[] key, Stream outStream);
	}
}
