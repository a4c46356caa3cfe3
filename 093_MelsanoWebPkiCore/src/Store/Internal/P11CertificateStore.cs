/*
 * Keeps one process-wide PKCS#11 token store built from a list of module paths, plus a login
 * provider that asks the user for token PINs. GetInstance builds the store on first use or on
 * refresh, disposing the old one and reusing its module list when none is given. The constructor
 * copies the paths and may add a macOS alias path. It then loads the store with the shared login
 * provider, so cached PINs survive a refresh. Certificates from all tokens are listed once and
 * cached. The login provider tries a PIN cached per token serial number before prompting, and
 * remembers PINs that succeed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Melsano.Pki;
using Melsano.Pki.Pkcs11;
using Melsano.Pki.Stores;
using Melsano.WebPkiCore.Api;

namespace Melsano.WebPkiCore.Store.Internal
{
    public class P11CertificateStore : IDisposable
    {
        /// <summary>
        /// On Mac, when the module list holds this bare library name and the file exists at the
        /// full path below, the full path is appended as an extra module.
        /// </summary>
        static string macSafeSignLibName = "libaetpkss.dylib";
        static string macSafeSignLibPath = "/Applications/tokenadmin.app/Contents/Frameworks/libaetpkss.dylib";

        /// <summary>
        /// Private copy of the module paths, alias included; GetInstance reuses it when refreshing
        /// without new modules.
        /// </summary>
        private readonly List<string> modules;
        private Pkcs11TokenStore p11Store;
        private List<PKCertificateWithKey> certificatesWithKey;
        private bool disposed;

        static P11CertificateStore current;

        public static P11CertificateStore GetInstance(bool refresh = false, IEnumerable<string> modules = null)
        {
            // refresh true rebuilds the store even when the module list is unchanged.
            if (current == null || refresh == true)
            {
                current?.Dispose();
                current = new P11CertificateStore(
                    modules: modules ?? current?.modules);
            }

            return current;
        }

        private P11CertificateStore(IEnumerable<string> modules)
        {
            // A null module list becomes empty; copying keeps the alias addition from altering the
            // caller's collection.
            this.modules = new List<string>(modules ?? new List<string>());

            this.addModulesAlias(this.modules);

            // The singleton login provider is shared by every store instance.
            this.p11Store = Pkcs11TokenStore.Load(
                modulePaths: this.modules,
                loginProvider: WebPkiLoginProvider.Instance,
                lazy: true);
        }

        public List<PKCertificateWithKey> GetCertificatesWithKey()
        {
            try
            {
                // Cached after the first success; when listing throws the field stays null, so the
                // next call tries again.
                if (certificatesWithKey == null)
                {
                    certificatesWithKey = p11Store.GetTokens().SelectMany(t => t.GetCertificatesWithKey()).ToList();
                }
            }
            catch (Exception e)
            {
                Logger.Error($"Error listing tokens: {e}");
            }

            // Callers get an empty list rather than null after a failure.
            return certificatesWithKey ?? new List<PKCertificateWithKey>();
        }

        public List<Pkcs11Token> GetTokens()
        {
            // Not cached: asks the store for its tokens on every call.
            return p11Store.GetTokens();
        }

        public void Dispose()
        {
            if (this.disposed)
            {
                return;
            }

            try
            {
                this.p11Store?.Dispose();
            }
            catch (Exception e)
            {
                Logger.Info($"Error disposing p11 store: {e}");
            }

            // Set even when disposing the store throws, so later calls return at once.
            this.disposed = true;
        }

        private void addModulesAlias(List<string> modules)
        {
            if (PlatformUtil.Platform == Platforms.Mac && 
                modules.Contains(macSafeSignLibName) && 
                File.Exists(macSafeSignLibPath))
            {
                modules.Add(macSafeSignLibPath);
            }
        }
    }

    class WebPkiLoginProvider : IPkcs11LoginProvider
    {
        /// <summary>
        /// Maps a token serial number to the last PIN that logged in successfully.
        /// </summary>
        Dictionary<string, string> pinCache;
        static WebPkiLoginProvider instance;

        /// <summary>
        /// Selects the prompt title: signing versus listing.
        /// </summary>
        public bool Signing { get; set; }

        public static WebPkiLoginProvider Instance
        {
            get
            {
                if(instance == null)
                {
                    instance = new WebPkiLoginProvider();
                }
                return instance;
            }
        }

        public WebPkiLoginProvider()
        {
            this.pinCache = new Dictionary<string, string>();
        }

        public void Login(Func<Pkcs11TokenInfo> updateTokenInfo, Func<string, LoginResult> executeLogin)
        {
            var tokenInfo = updateTokenInfo();

            LoginResult loginResult = null;
            // A cached PIN is tried first without prompting; if it is rejected it is removed so it
            // is not tried again.
            if(this.pinCache.TryGetValue(tokenInfo.SerialNumber, out var cachedPin))
            {
                loginResult = executeLogin(cachedPin);
                if (loginResult.Success)
                {
                    return;
                }
                else
                {
                    this.pinCache.Remove(tokenInfo.SerialNumber);
                }
            }

            var getPasswordFormat = Signing ? 
                Localization.GetString(Localization.Messages.PinSignTitle) : 
                Localization.GetString(Localization.Messages.PinListTitle);

            // The first prompt's error text follows the token flags in order: locked, final try,
            // then low count or a rejected cached PIN. For example, a cached PIN failing with
            // CKR_PIN_INCORRECT and no flags set shows the incorrect-PIN text.
            string errorText = null;
            if (tokenInfo.UserPinLocked == true)
            {
                errorText = Localization.GetString(Localization.Messages.TokenBlocked);
            }
            else if (tokenInfo.UserPinFinalTry == true)
            {
                errorText = Localization.GetString(Localization.Messages.PinLastTry);
            }
            else if (tokenInfo.UserPinCountLow == true || loginResult?.RV == Net.Pkcs11Interop.Common.CKR.CKR_PIN_INCORRECT)
            {
                errorText = Localization.GetString(Localization.Messages.PinIncorrect);
            }

            // Keeps prompting until a login succeeds, the dialog is cancelled (which throws) or the
            // token is locked. The token info and error text are refreshed after each failure.
            while (true)
            {
                // Result blocks the calling thread until the dialog returns.
                var requestedPin = UserInterface.GetPasswordAsync(
                    string.Format(getPasswordFormat, tokenInfo.Label),
                    errorText,
                    Localization.GetString(Localization.Messages.EnterPin)).Result;

                loginResult = executeLogin(requestedPin);

                if (loginResult.Success)
                {
                    // The PIN is cached only after a successful login.
                    this.pinCache[tokenInfo.SerialNumber] = requestedPin;
                    return;
                }
                else
                {
                    // Token info is re-read after each failure so the flags reflect the remaining
                    // retries.
                    tokenInfo = updateTokenInfo();
                    if (tokenInfo.UserPinLocked == true || loginResult.RV == Net.Pkcs11Interop.Common.CKR.CKR_PIN_LOCKED)
                    {
                        throw new Melsano.WebPki.CommonApi.WebPkiException(Localization.GetString(Localization.Messages.TokenBlocked), loginResult.Exception, Melsano.WebPki.CommonApi.ErrorCodes.Pkcs11Error);
                    }
                    // Otherwise the next prompt shows the last-try or incorrect-PIN text.
                    errorText = tokenInfo.UserPinFinalTry == true ?
                        Localization.GetString(Localization.Messages.PinLastTry) :
                        Localization.GetString(Localization.Messages.PinIncorrect);
                }
            }
        }
    }
}
