using Melsano.Pki.Pkcs11;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melsano.Pki.Stores
{
    /// <summary>
    /// Class for accessing keys and certificates stored on PKCS#11 cryptographic
    /// tokens. It loads the tokens from potentially many PKCS#11 libraries, handling
    /// the user login automatically through the use of an <see cref="IPkcs11LoginProvider"/>
    /// implementation.
    /// </summary>
    public class Pkcs11TokenStore : IDisposable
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
        /// What a lazily loaded store opens its tokens from on first use.
        /// </summary>
        private Func<List<Pkcs11Token>> loadTokens;

        /// <summary>
        /// Indicates if this store was already disposed (and thus cannot be used
        /// anymore).
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// Create a <see cref="Pkcs11TokenStore"/>.
        /// </summary>
        /// <param name="library">The full path to the PKCS#11 library.</param>
        /// <param name="loginProvider">An instance of an <see cref="IPkcs11LoginProvider"/>
        /// for handling PINs and token login.</param>
        public static Pkcs11TokenStore Load(string library, IPkcs11LoginProvider loginProvider)
        {
            // Wraps the single path in a one-element array so every overload shares one
            // constructor; token errors are not ignored.
            return new Pkcs11TokenStore(new string[] { library }, loginProvider, false);
        }

        /// <summary>
        /// Create a <see cref="Pkcs11TokenStore"/>.
        /// </summary>
        /// <param name="library">The full path to the PKCS#11 library.</param>
        /// <param name="loginProvider">An instance of an <see cref="IPkcs11LoginProvider"/>
        /// for handling PINs and token login.</param>
        /// <param name="ignoreTokensWithError">If true, tokens with initialization errors will
        /// be ignored</param>
        public static Pkcs11TokenStore Load(string library, IPkcs11LoginProvider loginProvider, bool ignoreTokensWithError)
        {
            // Same as the single-library overload, but passes the caller's choice on skipping
            // tokens that fail to initialize.
            return new Pkcs11TokenStore(new string[] { library }, loginProvider, ignoreTokensWithError);
        }

        /// <summary>
        /// Create a <see cref="Pkcs11TokenStore"/>.
        /// </summary>
        /// <param name="libraries">The full paths to the PKCS#11 libraries.</param>
        /// <param name="loginProvider">An instance of an <see cref="IPkcs11LoginProvider"/>
        /// for handling PINs and token login.</param>
        public static Pkcs11TokenStore Load(IEnumerable<string> libraries, IPkcs11LoginProvider loginProvider)
        {
            // Token errors are not ignored, so one failing token makes the whole load fail.
            return new Pkcs11TokenStore(libraries, loginProvider, false);
        }

        /// <summary>
        /// Create a <see cref="Pkcs11TokenStore"/>.
        /// </summary>
        /// <param name="libraries">The full paths to the PKCS#11 libraries.</param>
        /// <param name="loginProvider">An instance of an <see cref="IPkcs11LoginProvider"/>
        /// for handling PINs and token login.</param>
        /// <param name="ignoreTokensWithError">If true, tokens with initialization
        /// errors will be ignored</param>
        public static Pkcs11TokenStore Load(IEnumerable<string> libraries, IPkcs11LoginProvider loginProvider, bool ignoreTokensWithError)
        {
            // All public overloads end here; the private constructor is the only place that builds
            // the context and tokens.
            return new Pkcs11TokenStore(libraries, loginProvider, ignoreTokensWithError);
        }

        /// <summary>
        /// Create a <see cref="Pkcs11TokenStore"/>; a lazy store opens its tokens on the first
        /// <see cref="GetTokens"/>.
        /// </summary>
        public static Pkcs11TokenStore Load(IEnumerable<string> modulePaths, IPkcs11LoginProvider loginProvider, bool lazy, bool ignoreTokensWithError = false)
        {
            return new Pkcs11TokenStore(modulePaths, loginProvider, ignoreTokensWithError, lazy);
        }

        /// <summary>
        /// Create a <see cref="Pkcs11TokenStore"/>.
        /// </summary>
        /// <param name="libraries">The full paths to the PKCS#11 libraries.</param>
        /// <param name="loginProvider">An instance of an <see cref="IPkcs11LoginProvider"/>
        /// for handling PINs and token login.</param>
        /// <param name="ignoreTokenErrors">If true, tokens with initialization errors will 
        /// be ignored</param>
        private Pkcs11TokenStore(IEnumerable<string> libraries, IPkcs11LoginProvider loginProvider, bool ignoreTokenErrors = false, bool lazy = false)
        {
            // The error policy must be set on the context before GetTokens runs, because that call
            // initializes the tokens and may fail.
            context = new Pkcs11Context
            {
                IgnoreTokenErrors = ignoreTokenErrors
            };

            // create the PKCS#11 tokens, signaling the user if needed
            loadTokens = () => context.GetTokens(libraries, loginProvider);
            if (!lazy)
            {
                tokens = loadTokens();
            }
        }

        /// <summary>
        /// Gets the PKCS#11 tokens loaded in this store.
        /// </summary>
        /// <returns>List of loaded tokens.</returns>
        public List<Pkcs11Token> GetTokens()
        {
            // The tokens are released once the store is disposed, so handing them out afterwards
            // is refused.
            if (disposed)
            {
                throw new ObjectDisposedException(ToString());
            }

            // Returns the store's own list, so changes the caller makes to it are seen by Dispose.
            return tokens ?? (tokens = loadTokens());
        }

        /// <summary>
        /// The flag makes repeated calls do nothing, so the tokens and the context are each
        /// disposed at most once.
        /// </summary>
        public void Dispose()
        {
            if (!disposed)
            {
                foreach (Pkcs11Token t in tokens ?? new List<Pkcs11Token>())
                {
                    t.Dispose();
                }
                // The context is disposed after its tokens, so no token outlives the context that
                // opened it.
                context.Dispose();
                disposed = true;
            }
        }

    }
}
