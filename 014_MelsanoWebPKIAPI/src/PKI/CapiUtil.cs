/*
 * Opens the Windows certificate import wizard, limited to certificate import, for the "My" store
 * of the chosen location, and owned by a WPF window when one is given. When the wizard call
 * reports failure, the code throws a WebPkiException whose message carries the last Win32 error
 * code.
 */
using Melsano.WebPki.CommonApi;
using System;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Melsano.WebPKI.API.PKI {
    internal static class CapiUtil {

        public static void ShowImportCertificateWizard(StoreLocation? storeLocation = null, Window parent = null) {

            uint dwFlags = Win32.CRYPTUI_WIZ_IMPORT_ALLOW_CERT;

            // A null location adds neither destination flag, so only the allow-certificate flag is
            // passed.
            if (storeLocation == StoreLocation.CurrentUser) {
                dwFlags |= Win32.CRYPTUI_WIZ_IMPORT_TO_CURRENTUSER;

            } else if (storeLocation == StoreLocation.LocalMachine) {
                dwFlags |= Win32.CRYPTUI_WIZ_IMPORT_TO_LOCALMACHINE;
            }

            // Without a parent, IntPtr.Zero is passed, so the wizard has no owner window.
            var hwnd = parent != null ? new WindowInteropHelper(parent).Handle : IntPtr.Zero;

            // The call returns zero on failure.
            if (Win32.CryptUIWizImport(dwFlags, hwnd, "My", IntPtr.Zero, IntPtr.Zero) == 0) {
                throwExceptionWithLastError("Windows certificate import wizard failed");
            }

        }

        private static void throwExceptionWithLastError(string message) {

            throw new WebPkiException(
                string.Format("{0} (last error {1})", message, Marshal.GetLastWin32Error()),
                ErrorCodes.UNEXPECTED_EXCEPTION);
        }

    }

}
