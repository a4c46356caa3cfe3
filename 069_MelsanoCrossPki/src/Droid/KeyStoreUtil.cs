/*
 * Opens Java keystores, the Android keystore, optionally loaded, or an unloaded PKCS#12 keystore,
 * and adds extensions that read an alias as a private key entry.
 */
using System;

namespace Melsano.CrossPki.Droid
{
    static class KeyStoreUtil
    {
        public static Java.Security.KeyStore GetAndroidInstance()
        {
            return Java.Security.KeyStore.GetInstance("AndroidKeyStore");
        }

        public static Java.Security.KeyStore GetLoadedAndroidInstance()
        {
            var keystore = GetAndroidInstance();
            // The Android keystore must be loaded before any read or write; it takes no stream, so
            // null is passed.
            keystore.Load(null);
            return keystore;
        }

        public static Java.Security.KeyStore GetPkcs12Instance()
        {
            return Java.Security.KeyStore.GetInstance("pkcs12");
        }

        /// <summary>
        /// Throws when the alias is missing or holds another entry type, because GetEntry then
        /// returns null or the cast fails.
        /// </summary>
        public static Java.Security.KeyStore.PrivateKeyEntry GetKeyEntry(this Java.Security.KeyStore keystore, string alias)
        {
            var entry = keystore.GetEntry(alias, null) as Java.Security.KeyStore.PrivateKeyEntry;
            if (entry == null)
            {
                throw new Exception("Android Key entry is not an instance of a PrivateKeyEntry");
            }

            return entry;
        }

        /// <summary>
        /// Any failure of GetKeyEntry becomes false, so a missing alias and a certificate-only
        /// entry both report no key.
        /// </summary>
        public static bool HasPrivateKey(this Java.Security.KeyStore keystore, string alias)
        {
            try
            {
                return keystore.GetKeyEntry(alias) != null;
            }
            catch { }

            return false;
        }
    }
}
