namespace Melsano.TelreTo.Site.Services;

/// <summary>Holds the parameters returned by StreamEncryptor.EncryptStream.</summary>
public class EncryptedStreamParameters
{
	/// <summary>The content encryption key must be kept private to encrypt each block in the stream.</summary>
	public byte[] ContentEncryptionKey { get; init; }

	/// <summary>This will be used to generate a separate nonce for each block of the stream.</summary>
	public byte[] Nonce { get; init; }

	/// <summary>Need to keep this available in order to use the stream in the future.</summary>
	public byte[] ProtectedContentEncryptionKey { get; init; }

	/// <summary>Header to be placed at the start of the stream.
	/// Receivers can use StreamEncryptor.ReadProtectedKey to recover the content encryption key later.
	/// Instead of writing it to the stream, we store this value separately in the database.</summary>
	public byte[] Header { get; init; }
}
