/*
 * Loads certificates that have private keys from the macOS keychain through an interop layer and
 * keeps them in one process-wide instance. Reload disposes any earlier instance, loads a keychain
 * context and wraps each item handle in a KcPKCertificateWithKey, skipping items that fail. If the
 * keychain itself fails to load, the error is logged and the store stays empty. Current calls
 * Reload on first access, and Dispose releases the context before the wrappers' private keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Melsano.Pki;
using Melsano.WebPkiCore.Store.Internal.Mac;

namespace Melsano.WebPkiCore.Store.Internal
{
    public class MacKeychainCertificateStore : IDisposable
    {
        /// <summary>
        /// Filled only by Reload and returned as-is by GetCertificatesWithKey, so callers share
        /// this list instance.
        /// </summary>
        private List<PKCertificateWithKey> certificatesWithKey;
        private bool disposed;
        static MacKeychainCertificateStore current;

        MacKeychainInterop.Context Context { get; set; }

        public static MacKeychainCertificateStore Current
        {
            get
            {
                return current ?? (current = Reload());
            }
        }

        private MacKeychainCertificateStore()
        {
            this.certificatesWithKey = new List<PKCertificateWithKey>();
        }

        public static MacKeychainCertificateStore Reload()
        {
            if (current != null && !current.disposed)
            {
                current.Dispose();
            }
            // The static field is assigned before loading, so Current returns this instance even
            // when loading throws partway.
            current = new MacKeychainCertificateStore();

            try
            {
                Logger.Info("Loading keychain store");
                current.Context = MacKeychainInterop.LoadKeychain();
                Logger.Trace($"Got keychain items: {current.Context.ItemsHandle.Length}");
                foreach (var itemHandle in current.Context.ItemsHandle)
                {
                    try
                    {
                        // Per-item handling: one unreadable item is logged and skipped while the
                        // remaining items still load.
                        current.certificatesWithKey.Add(KcPKCertificateWithKey.Create(itemHandle));
                    }
                    catch (Exception e)
                    {
                        Logger.Info($"Error laoding certificate from keychain: {e}");
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Info($"Error loading keychain: {e}");
            }
            return current;
        }

        public List<PKCertificateWithKey> GetCertificatesWithKey()
        {
            return certificatesWithKey;
        }

        public void RemoveCertificate(byte[] thumbprint)
        {
            // Matches on the SHA-256 thumbprint byte by byte; with no match nothing happens.
            var certificate = certificatesWithKey.FirstOrDefault(c => c.Certificate.ThumbprintSHA256.SequenceEqual(thumbprint));

            if (certificate != null)
            {
                // The cast holds because Reload fills the list only through
                // KcPKCertificateWithKey.Create. The in-memory list keeps the entry until the next
                // Reload.
                MacKeychainInterop.RemoveItem((certificate as KcPKCertificateWithKey).IHandle);
            }
        }

        public void Dispose()
        {
            if (disposed)
            {
                return;
            }

            Logger.Trace("Disposing current keychain store");
            try
            {
                MacKeychainInterop.ReleaseKeychain(Context);
                certificatesWithKey.ForEach(c =>
                {
                    (c as KcPKCertificateWithKey)?.Dispose();
                });
            }
            catch (Exception e)
            {
                Logger.Info($"Error releasing keychain: {e}");
            }

            // Set even when releasing fails, so a second Dispose call returns immediately.
            disposed = true;
        }

        class KcPKCertificateWithKey : PKCertificateWithKey, IDisposable
        {
            readonly MacKeychainPrivateKey privateKey;

            public IntPtr IHandle { get; private set; }

            private KcPKCertificateWithKey(IntPtr iHandle, PKCertificate certificate, MacKeychainPrivateKey privateKey)
                : base(certificate, privateKey)
            {
                this.IHandle = iHandle;
                this.privateKey = privateKey;
            }

            public static KcPKCertificateWithKey Create(IntPtr iHandle)
            {
                var cert = PKCertificate.Decode(MacKeychainInterop.ReadCertificate(iHandle));
                // The private key is bound to the same keychain item handle and to the public key
                // decoded from that item's certificate.
                return new KcPKCertificateWithKey(iHandle, cert, new MacKeychainPrivateKey(iHandle, cert.SubjectPublicKey));
            }

            public void Dispose()
            {
                this.privateKey.Dispose();
            }
        }
    }
}
