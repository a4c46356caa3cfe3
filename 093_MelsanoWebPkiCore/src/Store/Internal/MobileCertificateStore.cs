/*
 * Supplies certificates whose private keys live on a remote mobile device. A static cache maps the
 * base64 form of a thumbprint to a certificate-with-key. Get only looks in that cache, while
 * GetOrAdd connects a MobileClient and builds the entry on a miss. MobilePrivateKey hands out a
 * MobileCsp that shares that client. MobileCsp hashes data locally with the chosen digest
 * algorithm and sends only the hash to the device for signing.
 */
using System;
using System.Collections.Generic;

using Melsano.Pki;
using Melsano.WebPki.CommonApi;
using Melsano.WebPkiCore.Clients;

namespace Melsano.WebPkiCore.Store.Internal
{
    public class MobileCertificateStore
    {
        /// <summary>
        /// Static, so one cache is shared by every caller; string keys are used because byte arrays
        /// would compare by reference.
        /// </summary>
        private static Dictionary<string, PKCertificateWithKey> mobileCertificatesCache = new Dictionary<string, PKCertificateWithKey>();

        public static PKCertificateWithKey Get(byte[] thumbprint)
        {
            // For example, thumbprint bytes {0x01, 0x02, 0x03} become the key "AQID", so equal
            // thumbprints find the same entry.
            var base64Thumbprint = Convert.ToBase64String(thumbprint);
            if (!mobileCertificatesCache.TryGetValue(base64Thumbprint, out var certificateWithKey))
            {
                // A miss returns null and does not contact any device.
                return null;
            }
            return certificateWithKey;
        }

        public static PKCertificateWithKey GetOrAdd(byte[] thumbprint, RemoteDevice device)
        {
            var base64Thumbprint = Convert.ToBase64String(thumbprint);
            if (!mobileCertificatesCache.TryGetValue(base64Thumbprint, out var certificateWithKey))
            {
                var client = new MobileClient(device);
                // Connects before either branch, since the else branch reads the certificate over
                // this connection; the private key reuses the same client for later signing.
                client.Connect();
                // Certificate content already supplied by the device is decoded locally, avoiding
                // a read from the device.
                if (device.CertificateContent != null)
                {
                    certificateWithKey = new PKCertificateWithKey(
                        CommonUtil.DecodeCertificate(device.CertificateContent),
                        new MobilePrivateKey(thumbprint, client));
                }
                else
                {
                    certificateWithKey = new PKCertificateWithKey(
                        client.ReadCertificate(thumbprint),
                        new MobilePrivateKey(thumbprint, client));
                }
                // Added only after the entry is built, so if Connect or decoding throws nothing is
                // cached and the next call tries again.
                mobileCertificatesCache.Add(base64Thumbprint, certificateWithKey);
            }

            return certificateWithKey;
        }
    }

    class MobilePrivateKey : IPrivateKey
    {
        MobileClient client;
        byte[] certificateThumbprint;

        public MobilePrivateKey(byte[] certificateThumbprint, RemoteDevice device)
        {
            // This constructor creates its own client without calling Connect.
            this.client = new MobileClient(device);
            this.certificateThumbprint = certificateThumbprint;
        }

        public MobilePrivateKey(byte[] certificateThumbprint, MobileClient client)
        {
            this.client = client;
            this.certificateThumbprint = certificateThumbprint;
        }

        public IEncryptionCsp GetEncryptionCsp()
        {
            throw new NotImplementedException();
        }

        public ISignatureCsp GetSignatureCsp(DigestAlgorithm digestAlgorithm)
        {
            // A new CSP is created per call, all sharing this key's client and thumbprint.
            return new MobileCsp(certificateThumbprint, client, digestAlgorithm);
        }
    }

    public class MobileCsp : ISignatureCsp
    {
        MobileClient client;
        DigestAlgorithm digestAlgorithm;
        byte[] certificateThumbprint;

        public MobileCsp(byte[] certificateThumbprint, MobileClient client, DigestAlgorithm digestAlgorithm)
        {
            this.certificateThumbprint = certificateThumbprint;
            this.client = client;
            this.digestAlgorithm = digestAlgorithm;
        }

        public bool CanSign
        {
            get
            {
                return true;
            }
        }

        public byte[] SignData(System.IO.Stream inputStream)
        {
            // The stream is hashed locally; only the digest goes to the device.
            return this.SignHash(digestAlgorithm.ComputeHash(inputStream));
        }

        public byte[] SignData(byte[] buffer)
        {
            return this.SignHash(digestAlgorithm.ComputeHash(buffer));
        }

        public byte[] SignData(byte[] buffer, int offset, int count)
        {
            // Copies count bytes starting at offset; for example, offset 4 and count 10 sign bytes
            // 4 through 13.
            var bufferToSign = new byte[count];
            Array.Copy(buffer, offset, bufferToSign, 0, count);

            return this.SignData(bufferToSign);
        }

        public byte[] SignHash(byte[] hash)
        {
            // The thumbprint tells the device which key to sign with.
            return client.SignHash(certificateThumbprint, digestAlgorithm, hash);
        }

        public bool VerifyData(byte[] dataSigned, byte[] signature)
        {
            throw new NotImplementedException();
        }

        public bool VerifyHash(byte[] hashSigned, byte[] signature)
        {
            throw new NotImplementedException();
        }
    }
}
