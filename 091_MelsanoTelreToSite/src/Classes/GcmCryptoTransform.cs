/*
 * Turns a block cipher into a keystream generator: each block of counter bytes followed by the IV
 * is encrypted in ECB mode and XORed with the data, so the same call both encrypts and decrypts.
 * TransformBlock handles whole blocks and TransformFinalBlock handles the trailing partial block.
 * Both advance one shared counter, so calls must come in stream order.
 */
using System;
using System.Security.Cryptography;

namespace Melsano.TelreTo.Site.Classes {
    
    // Generic ICryptoTransform implementation for Block Algorithms in Counter (CTR) mode
    public class GcmCryptoTransform : ICryptoTransform {
        private ICryptoTransform underlyingEncryptor;
        private byte[] counterBlocks;
        private int counter;
        private byte[] iv;

        public bool CanReuseTransform { get { return false; } }

        public bool CanTransformMultipleBlocks { get { return true; } }

        public int InputBlockSize { get { return underlyingEncryptor.OutputBlockSize; } }

        public int OutputBlockSize { get { return underlyingEncryptor.OutputBlockSize; } }

        public GcmCryptoTransform(SymmetricAlgorithm algorithm, byte[] iv, int counterInitialValue = 0) {
            algorithm.Mode = CipherMode.ECB; // This implementation supports only ECB mode
            algorithm.Padding = PaddingMode.None; // This implementation supports only the None padding scheme (i.e. no padding)
            // Only an encryptor is created, because decryption XORs with the same keystream.
            underlyingEncryptor = algorithm.CreateEncryptor();
            counter = counterInitialValue;
            this.iv = iv;
        }

        public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount,
                                  byte[] outputBuffer, int outputOffset) {
            encryptCounterBlocks(outputBuffer, outputOffset, inputCount);
            xor(outputBuffer, outputOffset,
                outputBuffer, outputOffset, inputBuffer, inputOffset,
                inputCount);
            return inputCount;
        }

        public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount) {
            // At most one block may remain, because only one counter block is generated below.
            if (inputCount > OutputBlockSize) { throw new Exception(); }

            byte[] encryptedCounter = new byte[OutputBlockSize];
            byte[] output = new byte[inputCount];

            // A full counter block is encrypted even for a short tail, and only its first
            // inputCount bytes are used.
            encryptCounterBlocks(encryptedCounter, 0, OutputBlockSize);
            xor(output, 0,
                encryptedCounter, 0, inputBuffer, inputOffset, inputCount);
            return output;
        }

        private void encryptCounterBlocks(byte[] buffer, int offset, int length) {
            if (counterBlocks == null || counterBlocks.Length < length) {
                counterBlocks = new byte[length];
            }
            // Clearing matters because the buffer is reused and may be longer than this request.
            Array.Clear(counterBlocks, 0, counterBlocks.Length);

            int OutputBlockSize = underlyingEncryptor.InputBlockSize;
            int blocksLen = 0;
            while (blocksLen < length) {
                // Each block holds the four BitConverter bytes of the counter at offset 0 and the
                // IV from offset 4. With 16-byte blocks and the counter at 5, a 32-byte request
                // builds blocks for 5 and 6 and leaves the counter at 7.
                BitConverter.GetBytes(counter++).CopyTo(counterBlocks, blocksLen);
                iv.CopyTo(counterBlocks, blocksLen + 4);

                blocksLen += OutputBlockSize;
            }

            underlyingEncryptor.TransformBlock(counterBlocks, 0, length, buffer, offset);
        }

        private static void xor(byte[] outputBuffer, int outputOffset,
                                byte[] inputBuffer, int inputOffset, byte[] inputBuffer2, int inputOffset2, int byteCount) {
            for (int n = 0; n < byteCount; n++) {
                // The output may be the same array and offset as the first input, as
                // TransformBlock passes them, since each byte is read before it is written.
                outputBuffer[outputOffset++] = (byte)(inputBuffer[inputOffset++] ^ inputBuffer2[inputOffset2++]);
            }
        }

        protected virtual void Dispose(bool disposing) {
            if (disposing) {
                underlyingEncryptor.Dispose();
            }
        }

        public void Dispose() {
            Dispose(true);
        }

    }
}
