/*
 * Logs in to a PKCS#11 token, first with a PIN remembered for that token's serial number and then
 * by prompting the user on an STA thread until a login succeeds or the prompt is cancelled. A PIN
 * is cached only after it succeeds, and a cached PIN that fails is dropped.
 */
using Melsano.Pki.Pkcs11;
using Melsano.WebPki.CommonApi;
using Net.Pkcs11Interop.Common;
using System;
using System.Collections.Generic;

namespace Melsano.WebPKI.API {
    internal class P11LoginProvider : IPkcs11LoginProvider {

        /// <summary>
        /// Maps token serial number to the last PIN that logged in successfully; it lives as long
        /// as this provider instance.
        /// </summary>
        private Dictionary<string, string> cachedPins;

        public P11LoginProvider() {
            cachedPins = new Dictionary<string, string>();
        }

        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public void Login(Func<Pkcs11TokenInfo> getTokenInfo, Func<string, LoginResult> login) {
            Pkcs11TokenInfo tokenInfo = getTokenInfo();
            LoginResult result = null;

            if (cachedPins.TryGetValue(tokenInfo.SerialNumber, out string cachedPin)) {
                result = login(cachedPin);
                if (result.Success)
                    return;
                // The failed result is kept, so the dialog below flags a low PIN count when the
                // code was CKR_PIN_INCORRECT.
                cachedPins.Remove(tokenInfo.SerialNumber);
            }

            string pin;
            while (true) {
                // Reset each round, so null after the dialog means it was cancelled or closed
                // without confirming.
                pin = null;
                Util.RunInStaThread(delegate {
                    string label = tokenInfo.Label;
                    bool pinCountLow = tokenInfo.UserPinCountLow || result?.RV == CKR.CKR_PIN_INCORRECT;
                    bool pinFinalTry = tokenInfo.UserPinFinalTry;
                    bool pinLocked = tokenInfo.UserPinLocked;
                    PinDialog dialog = new PinDialog(label, pinCountLow, pinFinalTry, pinLocked);
                    if (dialog.ShowDialogThrowingExceptions() == true) {
                        if (dialog.DialogResult == true) {
                            pin = dialog.PIN;
                            return;
                        }
                    }
                });
                if (pin == null) {
                    throw new WebPkiException("tokenPin.userCancelled", ErrorCodes.select_cancelled) {
                        UserMessage = Language.GetString(Messages.UserCancelled)
                    };
                }
                result = login(pin);
                if (result.Success) {
                    cachedPins[tokenInfo.SerialNumber] = pin;
                    return;
                }
                // Re-read so the next dialog shows the retry and lock flags after the failed
                // attempt.
                tokenInfo = getTokenInfo();
            }
        }
    }
}
