using Melsano.Pki.Asn1;
using Melsano.Pki.Stores;
using Melsano.Pki.Util.Licensing;
using System;
using System.Linq;

namespace Melsano.Pki.Cades {
    /// <summary>
    /// Class with methods to perform optimizations on CAdES signatures, such as shrinking parts that are already
    /// stored, signer certificates, etc.
    /// </summary>
    public static class CadesSignatureCompression {
        /// <summary>
        /// Computes the digest that is stored with a compressed object and checked again in
        /// Decompress, so it has to be the same on both sides.
        /// </summary>
        private static DigestAlgorithm UnsecureDigestAlgorithm = DigestAlgorithm.SHA256;

        /// <summary>
        /// Compress the <see cref="CadesSignatureStarter"/> (not yet signed), removing encapsulated content
        /// and signer certificates, if any.
        /// </summary>
        /// <param name="cadesSignature">The pre-CAdES signature.</param>
        /// <param name="store">A store with parts referenced by the signature.</param>
        /// <returns>The compressed signature</returns>
        /// <exception cref="PkiException">If there is a problem with the license.</exception>
        /// <exception cref="CompressionException">If there is a problem compressing the signature.</exception>
        public static byte[] Compress(byte[] cadesSignature, ISimpleStore store) {
            LicenseManager.Check(Features.Cades);
            var process = new CadesCompressionProcess(cadesSignature, store, false);
            process.Run();
            return process.CompressedSignature;
        }

        /// <summary>
        /// Remove encapsulated content and signer certificates, if any.
        /// </summary>
        /// <param name="cadesSignature">The pre-CAdES signature.</param>
        /// <param name="store">A store with parts referenced by the signature.</param>
        /// <param name="encapsulatedContent">The removed encapsulated content, or null if the signature does not
        /// have one.</param>
        /// <returns>Signature Starter with compressed parts.</returns>
        public static byte[] Compress(byte[] cadesSignature, ISimpleStore store, out byte[] encapsulatedContent) {
            LicenseManager.Check(Features.Cades);
            // The true flag makes the process hand back the removed content through
            // EncapsulatedContent, so the caller has to keep it and pass it to Decompress later.
            var process = new CadesCompressionProcess(cadesSignature, store, true);
            process.Run();
            encapsulatedContent = process.EncapsulatedContent;
            return process.CompressedSignature;
        }

        /// <summary>
        /// Decompress a compressed signature, restoring encapsulated content and signer certificates.
        /// </summary>
        /// <param name="compressedSignature">The compressed signature.</param>
        /// <param name="store">A store with parts referenced by the signature.</param>
        /// <returns>The decompressed signature</returns>
        /// <exception cref="PkiException">If there is a problem with the license.</exception>
        /// <exception cref="CompressionException">If there is a problem decompressing the signature.</exception>
        public static byte[] Decompress(byte[] compressedSignature, ISimpleStore store) {
            return Decompress(compressedSignature, store, null);
        }

        /// <summary>
        /// Decompress a compressed signature, restoring encapsulated content and signer certificates.
        /// </summary>
        /// <param name="compressedSignature">The compressed signature.</param>
        /// <param name="store">A store with parts referenced by the signature.</param>
        /// <param name="encapsulatedContent">The encapsulated content, or null if the signature does not have
        /// one.</param>
        /// <returns>The decompressed signature</returns>
        /// <exception cref="PkiException">If there is a problem with the license.</exception>
        /// <exception cref="CompressionException">If there is a problem decompressing the signature.</exception>
        public static byte[] Decompress(byte[] compressedSignature, ISimpleStore store, byte[] encapsulatedContent) {
            LicenseManager.Check(Features.Cades);
            // All stored parts are read through this wrapper, not straight from the caller's
            // store.
            var wrappedStore = new SimpleStoreWrapper(store, false, false, false);
            var obj = PkiCompressedObjectFactory.GetInstance(compressedSignature);
            if (obj is PkiCompressedObjectV1) {
                var objV1 = (PkiCompressedObjectV1)obj;
                var decompressed = DecompressObject(objV1.CompressedObject, objV1.StoredParts, wrappedStore, encapsulatedContent);
                // The rebuilt signature has to hash to the digest recorded at compression time,
                // which catches a wrong store entry, wrong content or bad offsets.
                if (!PkiUtil.ByteArraySequenceEqual(UnsecureDigestAlgorithm.ComputeHash(decompressed), objV1.OriginalDigest)) {
                    throw new Exception(PkiUtil.Coalesce(Resources.CompressedObjectVerificationFailure, Resources.GenericAccessSupportMessage));
                }
                return decompressed;
            } else {
                throw new Exception();
            }
        }

        /// <summary>
        /// Rebuilds the original bytes by splicing each stored part back in at its recorded
        /// offsets, one part after another, so every part's offsets refer to the buffer as left by
        /// the parts handled before it.
        /// </summary>
        internal static byte[] DecompressObject(byte[] compressedInput, System.Collections.Generic.IEnumerable<PkiCompressedObjectStoredPart> storedParts, ISimpleStore store, byte[] encapsulatedContent = null) {
            int diff;
            var buffer = PkiUtil.Decompress(compressedInput);
            foreach (var part in storedParts) {
                byte[] replacementBytes;
                // Encapsulated content is never read from the store and must come from the caller,
                // so the overload without it cannot rebuild signatures that had their content
                // removed.
                if (part.Index.ByteArraySequenceEqual(CadesCompressionProcess.EncapsulatedContentIndex)) {
                    if (encapsulatedContent == null) {
                        throw new Exception(PkiUtil.Coalesce(Resources.CadesIsRequiredToDecompress, Resources.GenericAccessSupportMessage));
                    }
                    replacementBytes = encapsulatedContent;
                } else {
                    replacementBytes = store.Get(part.Index);
                }
                // Each offset receives one full copy of the part, so the buffer grows by its
                // length times the offset count. For example, a 1000-byte buffer and a 200-byte
                // part at 3 offsets needs 1600 bytes.
                var newLength = buffer.Length + (long)replacementBytes.Length * part.Offsets.Count;
                // The sum is worked out in long so a large part or many offsets cannot wrap around
                // int before the size check.
                if (newLength > int.MaxValue) {
                    throw new Exception(PkiUtil.Coalesce(Resources.CompressedObjectVerificationFailure, Resources.GenericAccessSupportMessage));
                }
                var newBuffer = new byte[newLength];
                var bufferOffset = 0;
                var newBufferOffset = 0;

                foreach (int offset in part.Offsets) {
                    // Offsets point into the new buffer, so the gap before each one is copied from
                    // the old buffer first. They must be ascending and fit within the remaining
                    // old bytes, or the input is rejected.
                    diff = offset - newBufferOffset;
                    if (diff < 0 || diff > buffer.Length - bufferOffset) {
                        throw new Exception(PkiUtil.Coalesce(Resources.CompressedObjectVerificationFailure, Resources.GenericAccessSupportMessage));
                    }
                    if (diff > 0) {
                        Array.Copy(buffer, bufferOffset, newBuffer, newBufferOffset, diff);
                        newBufferOffset += diff;
                        bufferOffset += diff;
                    }

                    // The replaced bytes were taken out of the old buffer, so only the new
                    // buffer's position moves forward here.
                    Array.Copy(replacementBytes, 0, newBuffer, newBufferOffset, replacementBytes.Length);
                    newBufferOffset += replacementBytes.Length;
                }
                // Copies whatever old bytes remain after the last offset. A part with no offsets
                // gives back the same bytes unchanged.
                diff = buffer.Length - bufferOffset;
                if (diff > 0) {
                    Array.Copy(buffer, bufferOffset, newBuffer, newBufferOffset, diff);
                }
                buffer = newBuffer;
            }
            return buffer;
        }
    }
}
