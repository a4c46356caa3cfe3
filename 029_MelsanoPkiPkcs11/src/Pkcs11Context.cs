/*
 * Loads PKCS#11 libraries by path and builds a Pkcs11Token for every slot of every library loaded
 * so far. Loaded libraries stay keyed by path across GetTokens calls, so each one is loaded once
 * per context, and Dispose releases them all. Errors raised while reading token info are logged
 * and then skipped or rethrown, depending on the return code and IgnoreTokenErrors.
 */
using System;
using System.Collections.Generic;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;

namespace Melsano.Pki.Pkcs11
{
    /// <summary>
    /// Represents an PKCS#11 context. 
    /// </summary>
    internal class Pkcs11Context : IDisposable
    {
        /// <summary>
        /// When true, every Pkcs11Exception from reading token info is skipped.
        /// </summary>
        public bool IgnoreTokenErrors { get; set; }
        
        private readonly Dictionary<string, IPkcs11Library> contexts;

        public Pkcs11Context()
        {
            this.contexts = new Dictionary<string, IPkcs11Library>();
        }

        public List<Pkcs11Token> GetTokens(IEnumerable<string> libraries, IPkcs11LoginProvider loginProvider)
        {
            foreach (var library in libraries)
            {
                IPkcs11Library p11;
                // A failed load adds no entry, so the same path is tried again on the next call.
                if (!contexts.TryGetValue(library, out p11) || p11 == null)
                {
                    if (InternalUtil.TryLoadPkcs11(library, out p11)) 
                    {
                        contexts[library] = p11;
                    }
                }
            }

            // Walks every library loaded so far, not only those passed in this call.
            return getUsableTokens(loginProvider);
        }

        private List<Pkcs11Token> getUsableTokens(IPkcs11LoginProvider loginProvider)
        {
            var result = new List<Pkcs11Token>();
            
            foreach (var lib in new List<string>(contexts.Keys))
            {
                // Slots without a token are included. Per the PKCS#11 standard, they yield
                // CKR_TOKEN_NOT_PRESENT from GetTokenInfo, which is in the skipped set.
                foreach (var slot in contexts[lib].GetSlotList(SlotsType.WithOrWithoutTokenPresent))
                {
                    try
                    {
                        var tokenInfo = slot.GetTokenInfo();
                        if (tokenInfo == null) continue;

                        result.Add(new Pkcs11Token(lib, slot, tokenInfo, loginProvider));
                    }
                    catch (Pkcs11Exception e)
                    {
                        Logger.Warning(e, "Error on get token info with lib: " + lib);
                        if (!ignoreP11Error(e.RV))
                        {
                            throw;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The return codes listed here are skipped, and any other code is rethrown unless
        /// IgnoreTokenErrors is set.
        /// </summary>
        private bool ignoreP11Error(CKR rv)
        {
            if (IgnoreTokenErrors) return true;
            
            if (rv == CKR.CKR_OK ||
                rv == CKR.CKR_CANCEL ||
                rv == CKR.CKR_DEVICE_REMOVED ||
                rv == CKR.CKR_TOKEN_NOT_PRESENT ||
                rv == CKR.CKR_TOKEN_NOT_RECOGNIZED) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Each library is disposed on its own; an exception is logged and the loop moves on, and
        /// in that case the entry is not removed.
        /// </summary>
        public void Dispose()
        {
            foreach (var p11Lib in new List<string>(contexts.Keys))
            {
                try
                {
                    IPkcs11Library contextItem;
                    if (contexts.TryGetValue(p11Lib, out contextItem) && contextItem != null)
                    {
                        contextItem.Dispose();
                    }
                    contexts.Remove(p11Lib);
                }
                catch (Exception e)
                {
                    Logger.Error(e, "Error while disposing lib module");
                }
            }
        }
    }
}
