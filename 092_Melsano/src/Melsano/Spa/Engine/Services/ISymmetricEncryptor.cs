/*
 * Stream-based symmetric encryption with a caller-supplied key, plus extensions that apply it to
 * whole byte arrays by wrapping the input in a memory stream and collecting the output in another.
 */
using System.IO;

namespace Melsano.Spa.Engine.Services
{
	public interface ISymmetricEncryptor
	{
		void Encrypt(Stream inStream, byte[] key, Stream outStream);

		void Decrypt(Stream inStream, byte[] key, Stream outStream);
	}
}

namespace Melsano.Spa.Engine.Services
{
	public static class SymmetricEncryptorExtensions
	{
		/// <summary>
		/// Encrypts a whole buffer (the stream methods over memory streams).
		/// </summary>
		public static byte[] Encrypt(this ISymmetricEncryptor encryptor, byte[] data, byte[] key)
		{
			using var output = new System.IO.MemoryStream();
			encryptor.Encrypt(new System.IO.MemoryStream(data), key, output);
			// ToArray returns everything written to the stream, whatever its current position.
			return output.ToArray();
		}

		public static byte[] Decrypt(this ISymmetricEncryptor encryptor, byte[] data, byte[] key)
		{
			using var output = new System.IO.MemoryStream();
			encryptor.Decrypt(new System.IO.MemoryStream(data), key, output);
			return output.ToArray();
		}
	}
}
