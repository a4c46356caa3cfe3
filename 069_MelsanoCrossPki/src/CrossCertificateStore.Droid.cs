/*
 * Keeps X.509 certificates and their private keys in the Android keystore. Listing and removal
 * each open a freshly loaded keystore and walk every alias, decoding each X.509 entry into a
 * PKCertificate and skipping any that fail to decode. PKCS#12 import reads the bundle through a
 * separate pkcs12 keystore and copies each key entry into the Android keystore under a new random
 * alias. ImportCertificate turns a key made by CrossKeyStoreImplementation.GenerateRsaKeyPair,
 * whose entry holds a pending placeholder certificate, into a listed entry by replacing that
 * certificate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Melsano.CrossPki.Abstractions;
using Melsano.CrossPki.Droid;
using Melsano.CrossPki.Exceptions;
using Melsano.Pki;

namespace Melsano.CrossPki
{
    class CrossCertificateStoreImplementation : ICrossCertificateStore
    {
        /// <summary>
        /// Prefix of the subject that GenerateRsaKeyPair gives its placeholder certificate; the
        /// same literal is declared in CrossKeyStoreImplementation, and if the two differ, pending
        /// keys would show up in the listing.
        /// </summary>
        static readonly string pendingCertificateCN = "CN=pending-certificate-wpki";

        public List<PKCertificateWithKey> GetCertificatesWithKey()
        {
            var certsWithKey = new List<PKCertificateWithKey>();

            var ks = KeyStoreUtil.GetLoadedAndroidInstance();
            var keystoreAliases = ks.Aliases();

            while (keystoreAliases.HasMoreElements)
            {
                var alias = keystoreAliases.NextElement().ToString();
                // An alias is listed only when it holds an X.509 certificate, has a private key
                // entry and is not a pending placeholder, so a freshly generated key stays hidden
                // until ImportCertificate replaces its certificate.
                if (ks.GetCertificate(alias) is Java.Security.Cert.X509Certificate cert &&
                    ks.HasPrivateKey(alias) &&
                    !cert.SubjectX500Principal.Name.StartsWith(pendingCertificateCN))
                {
                    // An alias whose certificate can't be decoded is dropped silently, so one bad
                    // entry doesn't stop the rest from being listed.
                    try
                    {
                        var certificate = PKCertificate.Decode(cert.GetEncoded());
                        // The key is referenced by alias only; signing later reloads it from the
                        // keystore through MobilePrivateKey.
                        certsWithKey.Add(new PKCertificateWithKey(certificate, new MobilePrivateKey(alias)));
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return certsWithKey;
        }

        /// <summary>
        /// Aliases without a private key are searched too; an unknown thumbprint deletes nothing
        /// and raises no error.
        /// </summary>
        public void RemoveCertificate(byte[] certificateThumbprint)
        {
            var ks = KeyStoreUtil.GetLoadedAndroidInstance();
            var keystoreAliases = ks.Aliases();

            while (keystoreAliases.HasMoreElements)
            {
                var alias = keystoreAliases.NextElement().ToString();
                if (ks.GetCertificate(alias) is Java.Security.Cert.X509Certificate cert)
                {
                    try
                    {
                        var certificate = PKCertificate.Decode(cert.GetEncoded());
                        // Matches on the SHA-256 thumbprint of the encoded certificate, byte by
                        // byte.
                        if (certificate.ThumbprintSHA256.SequenceEqual(certificateThumbprint))
                        {
                            ks.DeleteEntry(alias);
                            // Only the first matching alias is deleted, and DeleteEntry removes
                            // the whole entry, key included.
                            break;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Returns only the certificates that were copied; entries without a key or certificate,
        /// non-X.509 certificates and certificate-only entries are left out. Importing the same
        /// bundle twice creates duplicate entries, since each gets a new alias.
        /// </summary>
        public List<PKCertificate> ImportPkcs12(byte[] pkcs12Content, string password)
        {
            var certificates = new List<PKCertificate>();

            var ks = KeyStoreUtil.GetPkcs12Instance();
            using (var stream = new System.IO.MemoryStream(pkcs12Content))
            {
                // The same password opens the bundle and, below, each key entry inside it.
                ks.Load(stream, password.ToCharArray());

                var keystoreAliases = ks.Aliases();
                while (keystoreAliases.HasMoreElements)
                {
                    var alias = keystoreAliases.NextElement().ToString();
                    if (ks.IsKeyEntry(alias))
                    {
                        var key = ks.GetKey(alias, password.ToCharArray());
                        var chain = ks.GetCertificate(alias);
                        if (key != null && chain != null)
                        {
                            try
                            {
                                if (chain is Java.Security.Cert.X509Certificate cert)
                                {
                                    certificates.Add(PKCertificate.Decode(cert.GetEncoded()));
                                    // Each key is stored under a new GUID alias with an empty key
                                    // password and a one-element chain holding just the leaf
                                    // certificate, so intermediates in the bundle are not copied.
                                    // The certificate is added to the result before the store
                                    // call, so it stays listed even if storing throws.
                                    KeyStoreUtil.GetLoadedAndroidInstance().SetKeyEntry(Guid.NewGuid().ToString(), key, string.Empty.ToCharArray(), new Java.Security.Cert.Certificate[] { chain });
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }

            return certificates;
        }

        /// <summary>
        /// Throws CrossPkiException when keyId has no private key entry.
        /// </summary>
        public void ImportCertificate(PKCertificate certificate, string keyId)
        {
            var ks = KeyStoreUtil.GetLoadedAndroidInstance();
            if (!ks.HasPrivateKey(keyId))
            {
                throw new CrossPkiException("Private key (" + keyId + ") not found for certificate: " + certificate.SubjectDisplayName);
            }

            using (var stream = new MemoryStream(certificate.EncodedValue))
            {
                // The certificate is re-parsed by the Java X509 factory because SetKeyEntry needs
                // a Java certificate object.
                var newCertificate = Java.Security.Cert.CertificateFactory.GetInstance("X509").GenerateCertificate(stream);
                // Rewrites the entry under the same alias with its existing private key, replacing
                // the placeholder certificate so the entry no longer carries the pending subject
                // that GetCertificatesWithKey filters out.
                ks.SetKeyEntry(keyId, ks.GetKey(keyId, null), string.Empty.ToArray(), new Java.Security.Cert.Certificate[] { newCertificate });
            }
        }
    }
}
