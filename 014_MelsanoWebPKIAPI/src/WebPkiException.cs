/*
 * Defines the exception type that carries an ErrorCodes value and an optional user-facing message,
 * and maps lower-level cryptography and PKCS#11 exceptions onto it. TryCreateMapped returns true
 * with a new WebPkiException when it recognises the input. It also reports whether the failure
 * came from PKCS#11.
 */
using Melsano.Pki;
using Melsano.WebPKI.API;

using System;
using System.Runtime.InteropServices;
using Melsano.Pki.Pkcs11.Exceptions;
using Net.Pkcs11Interop.Common;
using Melsano.WebPKI.API.Models;

namespace Melsano.WebPKI.API {
	public class WebPkiException : Exception {
		public string UserMessage { get; set; }

		public ErrorCodes Code { get; set; }

		/// <summary>
		/// Code defaults to Undefined, and UserMessage stays null unless it is set afterwards.
		/// </summary>
		public WebPkiException(string message, ErrorCodes code = ErrorCodes.Undefined) : base(message) {
			this.Code = code;
		}

        public WebPkiException(string message, Exception innerException, ErrorCodes code = ErrorCodes.Undefined) : base(message, innerException)
        {
			this.Code = code;
		}

		public static bool TryCreateMapped(Exception ex, out WebPkiException mapped, out bool p11Failure) {
			mapped = null;
			p11Failure = false;

			// A CryptographicException is first matched by its HRESULT from
			// Marshal.GetHRForException against three known values. Next comes a case-insensitive
			// search for the cancel phrase, which gives UserCancelled and a localized message.
			// Unmatched exceptions are logged and fall through to the PKCS#11 tests.
			if (ex is System.Security.Cryptography.CryptographicException) {
				int hrForException = Marshal.GetHRForException(ex);
				if (hrForException == NetCryptoErrors.KeysetNotDefined) {
					mapped = new WebPkiException(ex.Message, ex, ErrorCodes.CspKeysetNotDefined);
					mapped.UserMessage = Language.GetString(Messages.KeysetNotDefined);
					return true;
				} else if (hrForException == NetCryptoErrors.BadAlgorithmId) {
					mapped = new WebPkiException(ex.Message, ex, ErrorCodes.CspInvalidAlgorithm);
					return true;
				} else if (hrForException == NetCryptoErrors.BadProviderType) {
					mapped = new WebPkiException(ex.Message, ex, ErrorCodes.CspInvalidProviderType);
					return true;
                } else if (ex.Message.ToLower().Contains("the operation was canceled by the user"))
                {
                    mapped = new WebPkiException("User Cancelled", ex, ErrorCodes.UserCancelled);
                    mapped.UserMessage = Language.GetString(Messages.UserCancelled);
                    return true;
                }

                Util.Log(string.Format("Could not map exception ({0}) {1}: {2}", hrForException, ex.GetType().ToString(), ex.Message));
			}

			// Every PKCS#11 branch sets p11Failure. These two specific exception types keep only
			// the message, not the inner exception.
			if (ex is Pkcs11NotSupportedException) {
				mapped = new WebPkiException(ex.Message, ErrorCodes.P11NotSupported);
				p11Failure = true;
				return true;
			} else if (ex is Pkcs11KeyNotFoundException) {
				mapped = new WebPkiException(ex.Message, ErrorCodes.KeysetNotFound);
				p11Failure = true;
				return true;
            } else if (ex is Pkcs11Exception)
            {
                p11Failure = true;
                Pkcs11Exception p = ex as Pkcs11Exception;
                // A missing token or an invalid session handle becomes P11TokenNotFound. Every
                // other return value becomes the generic P11Error, and both wrap the original
                // exception.
                if (p.RV == CKR.CKR_TOKEN_NOT_PRESENT || p.RV == CKR.CKR_SESSION_HANDLE_INVALID)
                {
                    mapped = new WebPkiException("Token not found or disconnected. Could not find selected token", ex, ErrorCodes.P11TokenNotFound);
                    return true;
                }
                else
                {
                    mapped = new WebPkiException("Error on PKCS#11", ex, ErrorCodes.P11Error);
                    return true;
                }
            }

            // When nothing is recognised, mapped stays null and p11Failure stays false.
            return false;
		}
	}
}
