using Melsano.Pki.Pkcs11;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace Melsano.Pki.Stores
{
    /// <summary>
    /// A <see cref="ICertificateStore"/> that loads certificates and keys from
    /// PKCS#11 tokens.
    /// </summary>
    public class Pkcs11CertificateStore : 
        ICertificateStore,
        IDisposable
    {
        /// <summary>
        /// The PKCS#11 context for this loaded store.
        /// </summary>
        private Pkcs11Context context;

        /// <summary>
        /// The PKCS#11 tokens accessed by this store.
        /// </summary>
        private List<Pkcs11Token> tokens;

        /// <summary>
        /// The memory store containing all certificates loaded from the PKCS#11
        /// tokens.
        /// </summary>
        private MemoryCertificateStore certificateStore;

        /// <summary>
        /// Indicates if this store was already disposed (and thus cannot be used
        /// anymore).
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// Create a <see cref="Pkcs11CertificateStore"/>.
        /// </summary>
        /// <param name="library">The full path to the PKCS#11 library.</param>
        /// <param name="loginProvider">An instance of an <see cref="IPkcs11LoginProvider"/>
        /// for handling PINs and token login.</param>
        public static Pkcs11CertificateStore Load(string library, IPkcs11LoginProvider loginProvider)
        {
            // Wraps the single path in a one-element array so every overload goes through the same
            // constructor, with token errors not ignored.
            return new Pkcs11CertificateStore(new string[] { library }, loginProvider, false);
        }

        /// <summary>
        /// Create a <see cref="Pkcs11CertificateStore"/>.
        /// </summary>
        /// <param name="library">The full path to the PKCS#11 library.</param>
        /// <param name="loginProvider">An instance of an <see cref="IPkcs11LoginProvider"/>
        /// for handling PINs and token login.</param>
        /// <param name="ignoreTokensWithError">If true, tokens with initialization errors will
        /// be ignored</param>
        public static Pkcs11CertificateStore Load(string library, IPkcs11LoginProvider loginProvider, bool ignoreTokensWithError)
        {
            // Same as the single-library overload, but passes the caller's choice on whether
            // tokens that fail to initialize are skipped.
            return new Pkcs11CertificateStore(new string[] { library }, loginProvider, ignoreTokensWithError);
        }

        /// <summary>
        /// Create a <see cref="Pkcs11CertificateStore"/>.
        /// </summary>
        /// <param name="libraries">The full paths to the PKCS#11 libraries.</param>
        /// <param name="loginProvider">An instance of an <see cref="IPkcs11LoginProvider"/>
        /// for handling PINs and token login.</param>
        public static Pkcs11CertificateStore Load(IEnumerable<string> libraries, IPkcs11LoginProvider loginProvider)
        {
            // Token errors are not ignored here, so one failing token makes the whole load fail.
            return new Pkcs11CertificateStore(libraries, loginProvider, false);
        }

        /// <summary>
        /// Create a <see cref="Pkcs11CertificateStore"/>.
        /// </summary>
        /// <param name="libraries">The full paths to the PKCS#11 libraries.</param>
        /// <param name="loginProvider">An instance of an <see cref="IPkcs11LoginProvider"/>
        /// for handling PINs and token login.</param>
        /// <param name="ignoreTokensWithError">If true, tokens with initialization
        /// errors will be ignored</param>
        public static Pkcs11CertificateStore Load(IEnumerable<string> libraries, IPkcs11LoginProvider loginProvider, bool ignoreTokensWithError)
        {
            // All public overloads end here; the private constructor is the only place that builds
            // the context and tokens.
            return new Pkcs11CertificateStore(libraries, loginProvider, ignoreTokensWithError);
        }

        /// <summary>
        /// Create  a <see cref="Pkcs11CertificateStore"/>.
        /// </summary>
        /// <param name="libraries">The full paths to the PKCS#11 libraries.</param>
        /// <param name="loginProvider">An instance of an <see cref="IPkcs11LoginProvider"/>
        /// for handling PINs and token login.</param>
        /// <param name="ignoreTokenErrors">If true, tokens with initialization errors will 
        /// be ignored</param>
        private Pkcs11CertificateStore(IEnumerable<string> libraries, IPkcs11LoginProvider loginProvider, bool ignoreTokenErrors = false)
        {
            // The error policy has to be set on the context before GetTokens runs, because that
            // call is what initializes the tokens and may fail.
            context = new Pkcs11Context
            {
                IgnoreTokenErrors = ignoreTokenErrors
            };

            // create the PKCS#11 tokens, signaling the user if needed
            tokens = context.GetTokens(libraries, loginProvider);

            // memory store for all certificates in all tokens
            certificateStore = new MemoryCertificateStore(tokens.SelectMany(t => t.GetCertificates()));
        }

        /// <summary>
        /// Get the list of certificates with their associated keys.
        /// </summary>
        public List<PKCertificateWithKey> GetCertificatesWithKey()
        {
            // Stops use of tokens that Dispose has already released.
            if (disposed)
            {
                throw new ObjectDisposedException(ToString());
            }
            // Asks every token again on each call instead of reading the memory store, because
            // that store holds certificates only, not their keys.
            return tokens.SelectMany(t => t.GetCertificatesWithKey()).ToList();
        }

        /// <summary>
        /// Get all available certificates in all loaded tokens.
        /// </summary>
        public List<PKCertificate> GetCertificates()
        {
            // Reads the tokens live on each call, so the result can differ from the snapshot that
            // the lookup methods below search.
            return tokens.SelectMany(t => t.GetCertificates()).ToList();
        }

        /// <summary>
        /// Searches the memory store filled in the constructor, so certificates added to a token
        /// afterwards are not found here.
        /// </summary>
        public PKCertificate GetCertificate(Name issuerName, BigInteger serialNumber)
        {
            return certificateStore.GetCertificate(issuerName, serialNumber);
        }

        /// <summary>
        /// Looks up by key identifier in the same constructor-time snapshot.
        /// </summary>
        public PKCertificate GetCertificate(byte[] keyIdentifier)
        {
            return certificateStore.GetCertificate(keyIdentifier);
        }

        /// <summary>
        /// Returns every certificate in the snapshot whose subject matches, which may be several.
        /// </summary>
        public List<PKCertificate> GetCertificates(Name subjectName)
        {
            return certificateStore.GetCertificates(subjectName);
        }

        /// <summary>
        /// The flag makes repeated calls do nothing, so each token is disposed at most once.
        /// </summary>
        public void Dispose()
        {
            if (!disposed)
            {
                // Releases every token this store opened.
                tokens.ForEach(t => t.Dispose());
                context.Dispose();
                disposed = true;
            }
        }
    }

}
