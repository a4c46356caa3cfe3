using Microsoft.AspNetCore.DataProtection;
using System;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.IO;
using Melsano.Commons.BlobStorage;

namespace Melsano.TelreTo.Site.Services
{
    /// <summary>
    /// Provides functionality for working with encrypted streams.
    /// </summary>
    public class EncryptedStreamService
    {
        /// <summary>
        /// The content key is random per call, so each stream is encrypted under its own key and
        /// only its protected form is stored.
        /// </summary>
        private const int ContentEncryptionKeySize = 32; // AES-256
        private const int BlockSize = 16; // 128-bit blocks cipher
        private const int ContentEncryptionKeyLengthEncodingSize = sizeof(short);

        private const byte Version = 1;

        private static readonly byte[] MagicNumber = new byte[16]
        {
            0xBC, 0xCE, 0x1C, 0x6C, 0x11, 0xED, 0x73, 0x4D, 0x92, 0x1B, 0x32, 0x68, 0x8D, 0x2A, 0x99, 0x80
        };

        private readonly Lazy<RandomNumberGenerator> randomNumberGenerator;
        private readonly Lazy<IDataProtector> dataProtector;

        public EncryptedStreamService(IDataProtectionProvider dataProtectionProvider)
        {
            randomNumberGenerator = new(RandomNumberGenerator.Create);
            dataProtector = new(() => dataProtectionProvider.CreateProtector(DataProtectionPurposes.EncryptedStreamKeyProtection));
        }

        /// <summary>
        /// Copies the data from the source stream to a destination stream, encrypting it.
        /// </summary>
        /// <param name="source">The source stream.</param>
        /// <param name="dest">The destination stream.</param>
        /// <param name="digestAlg">The algorithm to compute the digest of the resulting encrypted data.</param>
        /// <returns>
        /// The result of a call to <see cref="BlobUtil.CopyToAndComputeDigestAsync(Stream, Stream, HashAlgorithmName, bool)"/>,
        /// that is, a digest of the encrypted output stream and the number of bytes written.
        /// </returns>
        public async Task<(string Digest, long BytesWritten)> CopyToEncryptedStreamAsync(Stream source,
            Stream dest, HashAlgorithmName? digestAlg = null)
        {
            var cek = generateContentEncryptionKey();
            // The protected key is written into the header, so decrypting needs the same data
            // protection purpose and key ring.
            var protectedCek = dataProtector.Value.Protect(cek);

            // Encodes content encryption key length as byte array in little endian encoding
            var protectedCekLengthEncoded = AppBitConverter.ToBytesLittleEndian((short)protectedCek.Length);

            var nonce = generateNonce();

            // The header order here (magic number, version, key length, protected key, nonce) must
            // match the reads in ReadFromEncryptedStreamAsync exactly.
            await dest.WriteAsync(MagicNumber);
            await dest.WriteAsync(new byte[1] { Version });
            await dest.WriteAsync(protectedCekLengthEncoded);
            await dest.WriteAsync(protectedCek);
            await dest.WriteAsync(nonce);

            // Use a wrapper stream to encrypt the data on-the-fly as it is copied, without having to hold all the
            // output in memory. 
            using var aesCtrStream = new AesCtrStream(dest, getHeaderLength(protectedCek), cek, nonce);
            // The digest is computed over the data as it passes into the encrypting stream, with
            // SHA-256 when no algorithm is given.
            return await source.CopyToAndComputeDigestAsync(aesCtrStream, digestAlg ?? HashAlgorithmName.SHA256);
        }

        /// <summary>
        /// Gets a stream that reads from the given encrypted stream on-the-fly - it decrypts the data as needed,
        /// meaning that the output data is never all held in memory or completely written to a temporary location.
        /// </summary>
        /// <param name="encryptedStream">The encrypted data stream. In most implementations, this should be a <see cref="MemoryStream"/>
        /// for performance considerations. However, this is not a restriction of <see cref="EncryptedStreamService"/> itself,
        /// as the underlying implementation could include extra buffering if the supplied stream is not seekable.</param>
        public async Task<Stream> ReadFromEncryptedStreamAsync(Stream encryptedStream)
        {
            // I. Read header
            var magicNumber = new byte[MagicNumber.Length];
            await encryptedStream.ReadExactlyAsync(magicNumber);
            if (!magicNumber.SequenceEqual(MagicNumber))
            {
                throw new Exception("The blob does not appear to be an encryted blob (magic number not found)");
            }

            var versionArr = new byte[1];
            await encryptedStream.ReadExactlyAsync(versionArr);
            var version = versionArr[0];
            // Only format version 1 is read; a newer writer version must come with a reader change
            // here.
            if (version != 1)
            {
                throw new NotSupportedException($"Unsupported encrypted blob version: {version}");
            }

            var protectedCekLengthEncoded = new byte[ContentEncryptionKeyLengthEncodingSize];
            await encryptedStream.ReadExactlyAsync(protectedCekLengthEncoded);
            var protectedCekLength = AppBitConverter.ToInt16LittleEndian(protectedCekLengthEncoded);
            var protectedCek = new byte[protectedCekLength];
            await encryptedStream.ReadExactlyAsync(protectedCek);

            // The nonce length must equal BlockSize, which the writer used when generating it.
            var nonce = new byte[16];
            await encryptedStream.ReadExactlyAsync(nonce);

            // Unprotect runs before any content is read, so a key ring or purpose mismatch fails
            // here instead of producing garbage output.
            return new AesCtrStream(encryptedStream, getHeaderLength(protectedCek),
                dataProtector.Value.Unprotect(protectedCek), nonce);
        }


        private byte[] generateContentEncryptionKey()
        {
            var key = new byte[ContentEncryptionKeySize];
            randomNumberGenerator.Value.GetBytes(key);
            return key;
        }

        private byte[] generateNonce()
        {
            var nonce = new byte[BlockSize];
            randomNumberGenerator.Value.GetBytes(nonce);
            return nonce;
        }

        private static int getHeaderLength(byte[] protectedCek)
        {
            // Header = magic number, one version byte, two length bytes, the protected key and the
            // block-sized nonce.
            return MagicNumber.Length + 1 + ContentEncryptionKeyLengthEncodingSize + protectedCek.Length
                + BlockSize;
        }
    }
}
