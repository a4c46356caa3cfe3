/*
 * Adapts PKCS#11 and cryptography types to the common API models. ToModel copies token, slot and
 * RSA mechanism details into a TokenModel. TryCreateMapped translates a caught exception into a
 * WebPkiException with an error code, and a second flag reports whether the failure came from the
 * PKCS#11 layer.
 */
using Net.Pkcs11Interop.Common;
using System;
using System.Security.Cryptography;

namespace Melsano.WebPKI.API {
    public static class Extensions {

        /// <summary>
        /// A flat copy: each model field is taken directly from the token's TokenInfo, SlotInfo or
        /// Mechanisms, with no conversion.
        /// </summary>
        public static Melsano.WebPki.CommonApi.TokenModel ToModel(
                this Melsano.Pki.Pkcs11.Pkcs11Token token) {
            return new Melsano.WebPki.CommonApi.TokenModel() {
                Initialized = token.TokenInfo.TokenInitialized,
                Label = token.TokenInfo.Label,
                Manufacturer = token.TokenInfo.Manufacturer,
                Model = token.TokenInfo.Model,
                SerialNumber = token.TokenInfo.SerialNumber,
                SlotDescription = token.SlotInfo.Description,
                SlotManufacturer = token.SlotInfo.Manufacturer,
                Mechanisms = new Melsano.WebPki.CommonApi.MechanismsModel() {
                    RsaGenerateKeyPair = token.Mechanisms.RsaGenerateKeyPair,
                    RsaMaxKeySize = token.Mechanisms.RsaMaxKeySize,
                    RsaMinKeySize = token.Mechanisms.RsaMinKeySize
                }
            };
        }

        /// <summary>
        /// Returns true with a mapped exception when the type or code is recognised, and false with
        /// null otherwise. An existing WebPkiException is passed through unchanged.
        /// isModuleCookieRelated is set only on the three PKCS#11 branches.
        /// </summary>
        public static bool TryCreateMapped(this Exception e, out WebPki.CommonApi.WebPkiException mapped,
                out bool isModuleCookieRelated) {

            mapped = null;
            isModuleCookieRelated = false;

            if (e is WebPki.CommonApi.WebPkiException) {
                mapped = e as WebPki.CommonApi.WebPkiException;
                return true;
            } else if (e is CryptographicException) {
                // The HRESULT carried by the exception selects the error code; only the
                // keyset-not-defined case also gets a localized user message.
                int code = System.Runtime.InteropServices.Marshal.GetHRForException(e);
                if (code == NetCryptoErrors.KeysetNotDefined) {
                    mapped = new WebPki.CommonApi.WebPkiException(e.Message, e, 
                            WebPki.CommonApi.ErrorCodes.ChosenCertificateNoPrivateKeyStore) {
                        UserMessage = Language.GetString(Messages.KeysetNotDefined)
                    };
                    return true;
                } else if (code == NetCryptoErrors.NoKey || code == NetCryptoErrors.BadKeyset) {
                    mapped = new WebPki.CommonApi.WebPkiException(e.Message, e, 
                            WebPki.CommonApi.ErrorCodes.ChosenCertificateNoPrivateKeyWithCsp);
                    return true;
                } else if (code == NetCryptoErrors.BadAlgorithmId) {
                    mapped = new WebPki.CommonApi.WebPkiException(e.Message, e,
                            WebPki.CommonApi.ErrorCodes.ChosenCertificateCspNoSha256);
                    return true;
                } else if (code == NetCryptoErrors.BadProviderType) {
                    mapped = new WebPki.CommonApi.WebPkiException(e.Message, e,
                            WebPki.CommonApi.ErrorCodes.ChosenCertificateCspNoPssSupport);
                    return true;
                } else if (e.Message.ToLower().Contains("incorrect password")) {
                    mapped = new WebPki.CommonApi.WebPkiException("Windows CAPI wrong pin prompt cancel",e,WebPki.CommonApi.ErrorCodes.UserCancelled) {
                        UserMessage = Language.GetString(Messages.UserCancelled)
                    };
                    return true;
                } else {
                    // Unknown HRESULTs are only logged, leaving mapped null so the method falls
                    // through to return false.
                    Util.Log(string.Format("Other CryptographicException --> WebPki.CommonApi.WebPkiException. Hr:{0} ExceptionType {1} Msg: {2}",
                        code, e.GetType().ToString(), e.Message));
                }
            } else if (e is Melsano.Pki.Pkcs11.Exceptions.Pkcs11NotSupportedException) {
                mapped = new WebPki.CommonApi.WebPkiException(e.Message, WebPki.CommonApi.ErrorCodes.Pkcs11NoMechanismException);
                isModuleCookieRelated = true;
                return true;
            } else if (e is Melsano.Pki.Pkcs11.Exceptions.Pkcs11KeyNotFoundException) {
                mapped = new WebPki.CommonApi.WebPkiException(e.Message, WebPki.CommonApi.ErrorCodes.ChosenCertificateNoPrivateKeyWithCsp);
                isModuleCookieRelated = true;
                return true;
            } else if (e is Net.Pkcs11Interop.Common.Pkcs11Exception) {
                isModuleCookieRelated = true;
                var pe = e as Net.Pkcs11Interop.Common.Pkcs11Exception;
                // A missing token or an invalid session handle is reported with the incorrect-PIN
                // error code.
                if (pe.RV == CKR.CKR_TOKEN_NOT_PRESENT || pe.RV == CKR.CKR_SESSION_HANDLE_INVALID) {
                    mapped = new WebPki.CommonApi.WebPkiException("PKCS#11 error", e,
                        WebPki.CommonApi.ErrorCodes.Pkcs11CkrPinIncorrect);
                    return true;
                } else if (pe.RV == CKR.CKR_PIN_EXPIRED) {
                    mapped = new WebPki.CommonApi.WebPkiException("PKCS#11 error", e,
                        WebPki.CommonApi.ErrorCodes.Pkcs11Error) {
                        UserMessage = Language.GetString(Messages.PinExpired)
                    };
                    return true;
                } else {
                    mapped = new WebPki.CommonApi.WebPkiException("PKCS#11 error", e,
                        WebPki.CommonApi.ErrorCodes.Pkcs11Error);
                    return true;
                }
                
            }
            // Reached for exception types not listed above and for unrecognised cryptographic
            // errors.
            return false;
        }

    }
}
