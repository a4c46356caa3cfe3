/*
 * Declares a P/Invoke binding to CryptUIWizImport in cryptui.dll, plus bit-flag constants that
 * callers OR together into its dwFlags argument.
 */
using System;
using System.Runtime.InteropServices;

namespace Melsano.WebPKI.API.PKI
{
    internal static class Win32
    {
        public const UInt32 CRYPTUI_WIZ_NO_UI = 0x00000001;
        public const UInt32 CRYPTUI_WIZ_IGNORE_NO_UI_FLAG_FOR_CSPS = 0x00000002;
        /// <summary>
        /// This value is the bitwise OR of the two flags above, 0x1 | 0x2 = 0x3.
        /// </summary>
        public const UInt32 CRYPTUI_WIZ_NO_UI_EXCEPT_CSP = 0x00000003;

        /// <summary>
        /// The import flags occupy separate bits, so for example ALLOW_CERT | TO_CURRENTUSER gives
        /// 0x00220000.
        /// </summary>
        public const UInt32 CRYPTUI_WIZ_IMPORT_ALLOW_CERT = 0x00020000;
        public const UInt32 CRYPTUI_WIZ_IMPORT_ALLOW_CRL = 0x00040000;
        public const UInt32 CRYPTUI_WIZ_IMPORT_ALLOW_CTL = 0x00080000;
        public const UInt32 CRYPTUI_WIZ_IMPORT_NO_CHANGE_DEST_STORE = 0x00010000;
        public const UInt32 CRYPTUI_WIZ_IMPORT_TO_LOCALMACHINE = 0x00100000;
        public const UInt32 CRYPTUI_WIZ_IMPORT_TO_CURRENTUSER = 0x00200000;
        public const UInt32 CRYPTUI_WIZ_IMPORT_REMOTE_DEST_STORE = 0x00400000;
        
		/// <summary>
		/// SetLastError lets callers read the failure code through Marshal.GetLastWin32Error when
		/// the call returns zero.
		/// </summary>
		[DllImport("cryptui.dll", SetLastError = true)]
        public static extern uint CryptUIWizImport(
            uint dwFlags,
            IntPtr hwndParent,
            [MarshalAs(UnmanagedType.LPWStr)] string pwszWizardTitle,
            IntPtr pImportSubject,
            IntPtr hDestCertStore);
    }
}
