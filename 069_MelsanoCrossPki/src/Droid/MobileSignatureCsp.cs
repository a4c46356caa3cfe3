/*
 * Signs and verifies with an RSA key held in the Android keystore through Java Signature objects.
 * Every operation reloads the keystore and fetches the private key entry by alias, so a deleted
 * alias makes the call throw. Data signing uses a digest-with-RSA algorithm, while hash signing
 * wraps the given hash in a DigestInfo and signs it with raw NONEwithRSA, giving the same PKCS#1
 * signature as signing the original data. Signing first runs
 * CrossCertificateStore.CheckUserAuthentication; verification does not.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Melsano.InternalBC;
using Melsano.Pki;

using Exception = System.Exception;

namespace Melsano.CrossPki.Droid
{
    class MobileSignatureCsp : ISignatureCsp
    {
        DigestAlgorithm digestAlgorithm;
        String alias;

        public bool CanSign => true;

        string SignatureAlgorithmName
        {
            get
            {
                // A digest name such as "SHA-256" becomes "SHA256withRSA", the Java algorithm
                // name.
                return digestAlgorithm.Name.Replace("-", string.Empty) + "withRSA";
            }
        }

        public MobileSignatureCsp(DigestAlgorithm digestAlgorithm, string alias)
        {
            this.digestAlgorithm = digestAlgorithm;
            this.alias = alias;
        }

        Java.Security.KeyStore.PrivateKeyEntry GetKeyEntry()
        {
            return KeyStoreUtil.GetLoadedAndroidInstance().GetKeyEntry(alias);
        }

        public byte[] SignData(byte[] buffer)
        {
            CrossCertificateStore.CheckUserAuthentication();

            var entry = GetKeyEntry();
            var sign = Java.Security.Signature.GetInstance(SignatureAlgorithmName);
            sign.InitSign(entry.PrivateKey);
            sign.Update(buffer);
            return sign.Sign();
        }

        public byte[] SignData(Stream inputStream)
        {
            using (var ms = new MemoryStream())
            {
                inputStream.CopyTo(ms);
                // The whole stream is read into memory before signing.
                return SignData(ms.ToArray());
            }
        }

        public byte[] SignData(byte[] buffer, int offset, int count)
        {
            // Array.Copy throws if offset and count run past the end of buffer.
            var toSign = new byte[count];
            Array.Copy(buffer, offset, toSign, 0, count);
            return SignData(toSign);
        }

        public byte[] SignHash(byte[] hash)
        {
            CrossCertificateStore.CheckUserAuthentication();

            var entry = GetKeyEntry();
            var sign = Java.Security.Signature.GetInstance("NONEwithRSA");
            sign.InitSign(entry.PrivateKey);
            sign.Update(DigestInfo.Encode(digestAlgorithm, hash));
            return sign.Sign();
        }

        public bool VerifyData(byte[] dataSigned, byte[] signature)
        {
            var entry = GetKeyEntry();
            var verify = Java.Security.Signature.GetInstance(SignatureAlgorithmName);
            // Uses the public key of the certificate stored with the key, which for a pending key
            // is the placeholder and still matches.
            verify.InitVerify(entry.Certificate);
            verify.Update(dataSigned);
            return verify.Verify(signature);
        }

        public bool VerifyHash(byte[] hashSigned, byte[] signature)
        {
            var entry = GetKeyEntry();
            var verify = Java.Security.Signature.GetInstance("NONEwithRSA");
            verify.InitVerify(entry.Certificate);
            verify.Update(DigestInfo.Encode(digestAlgorithm, hashSigned));
            return verify.Verify(signature);
        }
    }
}
