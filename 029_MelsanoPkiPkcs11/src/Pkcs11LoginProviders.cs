using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;
using System;
using RV = Net.Pkcs11Interop.Common.CKR;

namespace Melsano.Pki.Pkcs11
{
    /// <summary>
    /// Result of one login attempt. RV is null when the failure was not a PKCS#11 error, and then
    /// only Exception says why.
    /// </summary>
    public class LoginResult
    {
        public bool Success { get; internal set; }
        public RV? RV { get; internal set; }
        public Exception Exception { get; internal set; }
    }


    public static class Pkcs11LoginHandler
    {
        /// <summary>
        /// Turns exceptions thrown by the login action into a result, so login providers can retry
        /// without catching exceptions themselves.
        /// </summary>
        internal static LoginResult HandleLoginExecution(Action login)
        {
            RV? rv = null;
            bool success = false;
            Exception exception = null;
            try
            {
                login();
                success = true;
                rv = RV.CKR_OK;
            }
            catch (Pkcs11Exception ex)
            {
                exception = ex;
                rv = ex.RV;
                // A session that is already logged in counts as a success, with Exception still
                // set to the error.
                if (ex.RV == RV.CKR_USER_ALREADY_LOGGED_IN)
                {
                    success = true;
                }
            }
            catch (Exception ex)
            {
                // Errors that are not PKCS#11 errors leave RV null and Success false.
                exception = ex;
            }
            return new LoginResult 
            {
                Success = success,
                RV = rv,
                Exception = exception,
            };
        }
    }

    /// <summary>
    /// Login provider that uses a static PIN for logging in PKCS#11 tokens.
    /// </summary>
    public class StaticLoginProvider : IPkcs11LoginProvider
    {
        /// <summary>
        /// The static PIN to be used.
        /// </summary>
        private string staticPin;

        /// <summary>
        /// Creates a static login provider.
        /// </summary>
        /// <param name="staticPin">The PIN to use.</param>
        public StaticLoginProvider(string staticPin)
        {
            // Nothing is checked here; the PIN is only used when Login runs.
            this.staticPin = staticPin;
        }

        /// <summary>
        /// Login implementation for static pin login.
        /// </summary>
        /// <param name="updateTokenInfo">Operation for updating token info (if the operation fail with token locked)</param>
        /// <param name="executeLogin">The operation that executes the login into the given token.</param>
        public virtual void Login(Func<Pkcs11TokenInfo> updateTokenInfo, Func<string, LoginResult> executeLogin)
        {
            // Tries the PIN once with no retry, so a wrong PIN uses up one of the token's attempts
            // for each call.
            if (!executeLogin(staticPin).Success)
            {
                throw new IncorrectPinException();
            }
        }
    }
}
