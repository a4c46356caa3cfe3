/*
 * Creates RSA key pairs inside the Android keystore and hands back handles to them. A random alias
 * names the key, serves as the key id, and is embedded in the subject of the self-signed
 * placeholder certificate the keystore makes, which marks the key as pending until a real
 * certificate is imported. The public modulus and exponent are read through JNI into RSAParameters
 * so a certificate request can be built from them, while the private key stays in the keystore and
 * is referenced only by alias.
 */
using System;

using Android.Security;
using Android.Security.Keystore;
using Melsano.CrossPki.Abstractions;
using Melsano.CrossPki.Droid;
using Melsano.CrossPki.Exceptions;
using Melsano.Pki;

namespace Melsano.CrossPki
{
    public class CrossKeyStoreImplementation : ICrossKeyStore
    {
        static readonly string pendingCertificateCN = "CN=pending-certificate-wpki";

        public MobileKeyPair GenerateRsaKeyPair(int keySize)
        {
            // The "N" format gives 32 hex digits without hyphens; this one string is the keystore
            // alias, the key id and part of the placeholder subject.
            var alias = Guid.NewGuid().ToString("N");
            var subject = formatPendingCetificateDN(alias);

            var keyPairGenerator = Java.Security.KeyPairGenerator.GetInstance("RSA", "AndroidKeyStore");
            Java.Security.Spec.IAlgorithmParameterSpec parameterSpec;

            // Both branches request the given key size and a placeholder certificate with serial
            // number 1 and the pending subject. The newer spec's digest list includes NONE, which
            // MobileSignatureCsp.SignHash needs for NONEwithRSA, and only PKCS#1 signature padding
            // is allowed.
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.M)
            {
                // api >= Android 6.0
                parameterSpec = new KeyGenParameterSpec.Builder(alias, KeyStorePurpose.Sign | KeyStorePurpose.Verify)
                        .SetDigests("MD5", "NONE", "SHA-1", "SHA-256", "SHA-384", "SHA-512")
                        .SetSignaturePaddings("PKCS1")
                        .SetKeySize(keySize)
                        .SetCertificateSubject(new Javax.Security.Auth.X500.X500Principal(subject))
                        .SetCertificateSerialNumber(Java.Math.BigInteger.One)
                        .Build();
            }
            else
            {
                // api < Android 6.0
#pragma warning disable CS0618 // Type or member is obsolete
                var currentDate = new Java.Util.Date();
                // The older spec needs explicit validity dates for the placeholder certificate.
                parameterSpec = new KeyPairGeneratorSpec.Builder(Android.App.Application.Context)
                        .SetAlias(alias)
                        .SetSubject(new Javax.Security.Auth.X500.X500Principal(subject))
                        .SetSerialNumber(Java.Math.BigInteger.One)
                        .SetStartDate(currentDate)
                        .SetEndDate(new Java.Util.Date(currentDate.Year + 10, 1, 1))
                        .SetKeySize(keySize)
                        .SetKeyType("RSA")
                        .Build();
#pragma warning restore CS0618 // Type or member is obsolete
            }

            // Generating stores the key pair and its placeholder certificate in the keystore under
            // the alias.
            keyPairGenerator.Initialize(parameterSpec);
            var keyPair = keyPairGenerator.GenerateKeyPair();
            var publicKey = keyPair.Public;

            //Workaround to cast Java.Security.IPublicKey to interfaces/RSAPublicKey class
            var rsaKey = Android.Runtime.JNIEnv.FindClass("java/security/interfaces/RSAKey");
            // The public key is typed only as IPublicKey, so the RSA getters are looked up on the
            // RSAKey and RSAPublicKey interfaces and called through JNI.
            var rsaPublicKey = Android.Runtime.JNIEnv.FindClass("java/security/interfaces/RSAPublicKey");

            var rsaParameters = new System.Security.Cryptography.RSAParameters();

            var getModulusMethod = Android.Runtime.JNIEnv.GetMethodID(rsaKey, "getModulus", "()Ljava/math/BigInteger;");
            // If a method ID is not found, that field stays null in rsaParameters.
            if (getModulusMethod != IntPtr.Zero)
            {
                var modulus = Java.Lang.Object.GetObject<Java.Math.BigInteger>(Android.Runtime.JNIEnv.CallObjectMethod(publicKey.Handle, getModulusMethod), Android.Runtime.JniHandleOwnership.TransferLocalRef);
                // Java's toByteArray gives big-endian two's-complement bytes, so a modulus with
                // its top bit set gets a leading zero byte: a 2048-bit modulus yields 257 bytes.
                rsaParameters.Modulus = modulus.ToByteArray();
            }

            var getPublicExponentMethod = Android.Runtime.JNIEnv.GetMethodID(rsaPublicKey, "getPublicExponent", "()Ljava/math/BigInteger;");
            if (getPublicExponentMethod != IntPtr.Zero)
            {
                var exponent = Java.Lang.Object.GetObject<Java.Math.BigInteger>(Android.Runtime.JNIEnv.CallObjectMethod(publicKey.Handle, getPublicExponentMethod), Android.Runtime.JniHandleOwnership.TransferLocalRef);
                rsaParameters.Exponent = exponent.ToByteArray();
            }

            // KeyId and the private key handle both refer to the same alias.
            return new MobileKeyPair()
            {
                KeyId = alias,
                PrivateKey = new MobilePrivateKey(alias),
                PublicKey = new Melsano.Pki.RSAPublicKey(rsaParameters)
            };
        }

        /// <summary>
        /// Returns a handle only when a private key entry exists under keyId; otherwise throws
        /// CrossPkiException.
        /// </summary>
        public IPrivateKey GetPrivateKey(string keyId)
        {
            var ks = KeyStoreUtil.GetLoadedAndroidInstance();
            if (ks.HasPrivateKey(keyId))
            {
                return new MobilePrivateKey(keyId);
            }
            else
            {
                throw new CrossPkiException("Private key not found: " + keyId);
            }
        }

        /// <summary>
        /// For alias "ab12" this returns "CN=pending-certificate-wpki-ab12".
        /// </summary>
        private string formatPendingCetificateDN(string keyId)
        {
            return pendingCertificateCN + "-" + keyId;
        }
    }
}
