/*
 * Signs through a remote mobile device. The digest is computed locally with the chosen algorithm,
 * and only the hash is sent, with the key's encrypted info, to MobileClient.SignHash.
 * MobilePrivateKey holds one client and one block of encrypted info. Each MobileCsp it creates
 * shares both of them and adds a digest algorithm.
 */
using Melsano.Pki;
using Melsano.WebPKI.API.Managers;
using Melsano.WebPki.CommonApi;
using System;
using System.Windows;

namespace Melsano.WebPKI.API.PKI {

    public class MobileCsp : ISignatureCsp {

        private MobileClient mobileClient;
        private DigestAlgorithm digestAlgorithm;
        /// <summary>
        /// Opaque bytes. They are passed unchanged to the client with every signature request.
        /// </summary>
        private byte[] encryptedInfo;

        public MobileCsp(byte[] encryptedInfo, MobileClient mobileClient, DigestAlgorithm digestAlgorithm) {
            this.encryptedInfo = encryptedInfo;
            this.mobileClient = mobileClient;
            this.digestAlgorithm = digestAlgorithm;
        }

        /// <summary>
        /// This is a constant true; it does not check whether the device is reachable.
        /// </summary>
        public bool CanSign {
            get {
                return true;
            }
        }

        public byte[] SignData(System.IO.Stream stream) {

            // The rest of the stream is copied into memory, so the whole input is held as one
            // array before it is hashed.
            using (System.IO.MemoryStream tempStream = new System.IO.MemoryStream()) {
                stream.CopyTo(tempStream);
                return SignData(tempStream.ToArray());
            }
        }

        public byte[] SignData(byte[] data) {
            // The same digest algorithm is used for hashing and is also passed to the client with
            // the hash.
            return SignHash(this.digestAlgorithm.ComputeHash(data));
        }

        public byte[] SignData(byte[] data, int offset, int count) {

            // Copies just the requested slice, so offset 4 and count 10 hash bytes 4 through 13.
            // Array.Copy throws if the range goes past the end of data.
            byte[] temp = new byte[count];
            Array.Copy(data, offset, temp, 0, count);
            return SignData(temp);
        }

        public byte[] SignHash(byte[] hash) {
            return this.mobileClient.SignHash(this.encryptedInfo, this.digestAlgorithm, hash);
        }

        public bool VerifyData(byte[] data, byte[] signature) {
            throw new NotImplementedException();
        }

        public bool VerifyHash(byte[] hash, byte[] signature) {
            throw new NotImplementedException();
        }
    }

    public class MobilePrivateKey : IPrivateKey {

        MobileClient mobileClient;
        byte[] encryptedInfo;

        /// <summary>
        /// This constructor makes its own client for the device, whereas the other one reuses a
        /// given client.
        /// </summary>
        public MobilePrivateKey(byte[] encryptedInfo, RemoteDevice device) {
            this.mobileClient = new MobileClient(device);
            this.encryptedInfo = encryptedInfo;
        }

        public MobilePrivateKey(byte[] encryptedInfo, MobileClient mobileClient) {
            this.mobileClient = mobileClient;
            this.encryptedInfo = encryptedInfo;
        }

        public IEncryptionCsp GetEncryptionCsp() {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Each call returns a new MobileCsp, and all of them share this key's client and encrypted
        /// info.
        /// </summary>
        public ISignatureCsp GetSignatureCsp(DigestAlgorithm digestAlgorithm) {
            return new MobileCsp(this.encryptedInfo, this.mobileClient, digestAlgorithm);
        }
    }
}
