/*
 * Stores and reads blobs in the named "External" blob storage, encrypting each blob with its own
 * key. PutAsync generates a random 32-byte content key and a 16-byte nonce and protects the key
 * with ASP.NET Core Data Protection. It writes the header laid out in the format summary, then
 * copies the plaintext through an AesCtrStream into the blob. OpenReadAsync reads the same header
 * in the same order, checks the magic number and version, unprotects the key and returns an
 * AesCtrStream over the rest of the blob. Both methods throw when "External" is not a configured
 * named service.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.Commons.BlobStorage;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Options;
using System.Security.Cryptography;

namespace Melsano.AmpliaRegNg.Site.Services;

public class ExternalBlobStorage
{
  private IOptions<BlobStorageServicesOptions> blobStorageServicesOptions;
  private IBlobStorageFactory blobStorageFactory;

  /// <summary>
  /// AES-CTR encrypted blob format:
  /// 
  /// Fixed length (bytes):
  ///   0x00 - 0x0F - Magic number
  ///   0x10        - Version (value 1)
  ///   0x11 - 0x12 - Protected CEK length (little-endian)
  /// Variable length:
  ///   0x13 - xxxx - Protected CEK
  ///   NEXT 16     - Nonce (16 random bytes)
  ///   NEXT        - Encrypted data (AES-CTR, using CEK and Nonce)
  ///
  /// </summary>

  private const int ContentEncryptionKeySize = 32;
  /// <summary>
  /// Also used as the nonce length.
  /// </summary>
  private const int BlockSize = 16;
  /// <summary>
  /// The protected key length is stored in two bytes.
  /// </summary>
  private const int ContentEncryptionKeyLengthEncodingSize = 2;

  private const byte Version = 1;

  private static readonly byte[] MagicNumber = { 0xBC, 0xCE, 0x1C, 0x6C, 0x11, 0xED, 0x73, 0x4D, 0x92, 0x1B, 0x32, 0x68, 0x8D, 0x2A, 0x99, 0x80 };

  /// <summary>
  /// Both are created only on first use, so constructing the service does not touch the random
  /// generator or Data Protection.
  /// </summary>
  private readonly Lazy<RandomNumberGenerator> randomNumberGenerator;
  private readonly Lazy<IDataProtector> dataProtector;

  public ExternalBlobStorage(
    IOptions<BlobStorageServicesOptions> blobStorageServicesOptions, 
    IDataProtectionProvider dataProtectionProvider,
    IBlobStorageFactory blobStorageFactory
  )
  {
    this.blobStorageServicesOptions = blobStorageServicesOptions;
    this.blobStorageFactory = blobStorageFactory;

    randomNumberGenerator = new Lazy<RandomNumberGenerator>(() => RandomNumberGenerator.Create());
    dataProtector = new Lazy<IDataProtector>(() => dataProtectionProvider.CreateProtector(DataProtectionPurposes.ExternalBlobStorageContentEncryptionKeyProtection));
  }

  public bool IsConfigured()
  {
    // Checks only that the name is listed in the options.
    return blobStorageServicesOptions.Value.NamedServices.Contains("External");
  }

  public async Task PutAsync(string folder, string blobName, Stream stream)
  {
    ensureConfigured();

    var cek = generateContentEncryptionKey();
    var protectedCek = dataProtector.Value.Protect(cek);
    // The length is encoded as a signed 16-bit value, so the format describes protected keys up to
    // 32767 bytes.
    var protectedCekLengthEncoded = AppBitConverter.GetBytesLittleEndian((short)protectedCek.Length);
    var nonce = generateNonce();

    using (var blobStream = await getBlobStorage().OpenWriteAsync(folder, blobName))
    {
      // The header fields are written in the order OpenReadAsync reads them. Changing either order
      // makes blobs unreadable by the other method.
      await blobStream.WriteAsync(MagicNumber);
      await blobStream.WriteAsync(new byte[] { Version });
      await blobStream.WriteAsync(protectedCekLengthEncoded);
      await blobStream.WriteAsync(protectedCek);
      await blobStream.WriteAsync(nonce);
      // The header length is the byte offset where the encrypted data begins.
      using (var aesCtrStream = new AesCtrStream(blobStream, getHeaderLength(protectedCek), cek, nonce, false))
      {
        await stream.CopyToAsync(aesCtrStream);
      }
    }
  }

  public async Task<Stream> OpenReadAsync(string folder, string blobName)
  {
    ensureConfigured();

    var blobStream = await getBlobStorage().OpenReadAsync(folder, blobName);

    var readMagicNumber = new byte[MagicNumber.Length];
    // ReadExactlyAsync throws EndOfStreamException if the blob ends before the field is full.
    await blobStream.ReadExactlyAsync(readMagicNumber);
    if (!readMagicNumber.SequenceEqual(MagicNumber))
      throw new Exception("The blob does not appear to be an encryted blob (magic number not found)");

    var readVersionBuf = new byte[1];
    await blobStream.ReadExactlyAsync(readVersionBuf);
    var readVersion = readVersionBuf[0];
    if (readVersion != Version)
      throw new NotSupportedException($"Unsupported encrypted blob version: {readVersion}");

    var protectedCekLengthEncoded = new byte[ContentEncryptionKeyLengthEncodingSize];
    await blobStream.ReadExactlyAsync(protectedCekLengthEncoded);
    var readProtectedCekLength = AppBitConverter.ToInt16LittleEndian(protectedCekLengthEncoded);
    var readProtectedCek = new byte[readProtectedCekLength];
    await blobStream.ReadExactlyAsync(readProtectedCek);
    var readNonce = new byte[BlockSize];
    await blobStream.ReadExactlyAsync(readNonce);

    // The caller owns the returned stream, which wraps blobStream. Unprotect throws if the key was
    // not protected with this purpose by the same key ring.
    return new AesCtrStream(blobStream, getHeaderLength(readProtectedCek), dataProtector.Value.Unprotect(readProtectedCek), readNonce, false);
  }

  /// <summary>
  /// The folder enum name and the Guid's default hyphenated text become the folder and blob names.
  /// </summary>
  public Task PutAsync(BlobStorageFolders folder, Guid blobId, Stream stream)
  {
    return PutAsync(folder.ToString(), blobId.ToString(), stream);
  }

  public Task<Stream> OpenReadAsync(BlobStorageFolders folder, Guid blobName)
  {
    return OpenReadAsync(folder.ToString(), blobName.ToString());
  }

  private void ensureConfigured()
  {
    if (!IsConfigured())
      throw new Exception("External blob storage is not configured");
  }

  private IBlobStorage getBlobStorage()
  {
    return blobStorageFactory.GetBlobStorage("External");
  }

  private byte[] generateContentEncryptionKey()
  {
    var cek = new byte[ContentEncryptionKeySize];
    randomNumberGenerator.Value.GetBytes(cek);
    return cek;
  }

  private byte[] generateNonce()
  {
    var nonce = new byte[BlockSize];
    randomNumberGenerator.Value.GetBytes(nonce);
    return nonce;
  }

  /// <summary>
  /// The header is the 16-byte magic number, 1 version byte, the 2-byte length, the protected key
  /// and the 16-byte nonce. With a 100-byte protected key it is 16 + 1 + 2 + 100 + 16 = 135.
  /// </summary>
  private static int getHeaderLength(byte[] protectedCek)
  {
    return MagicNumber.Length + 1 + ContentEncryptionKeyLengthEncodingSize + protectedCek.Length + BlockSize;
  }

}
