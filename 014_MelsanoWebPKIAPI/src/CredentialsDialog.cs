/*
 * Shows the Windows credential prompt through credui.dll and turns the packed buffer it returns
 * into a NetworkCredential. GetCredentialsVistaAndUp fills a CREDUI_INFO structure, calls
 * CredUIPromptForWindowsCredentials, unpacks the result with CredUnPackAuthenticationBuffer, and
 * then frees the prompt's buffer with CoTaskMemFree before returning.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;

namespace Melsano.WebPKI.API {
    internal class CredentialsDialog {

        /// <summary>
        /// Marshaled sequentially with the automatic character set so the string fields line up
        /// with the native structure; cbSize must hold its unmanaged size before the call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct CREDUI_INFO {
            public int cbSize;
            public IntPtr hwndParent;
            public string pszMessageText;
            public string pszCaptionText;
            public IntPtr hbmBanner;
        }

        [DllImport("ole32.dll")]
        public static extern void CoTaskMemFree(IntPtr ptr);

        [DllImport("credui.dll", CharSet = CharSet.Auto)]
        private static extern bool CredUnPackAuthenticationBuffer(
            int dwFlags,
            IntPtr pAuthBuffer,
            uint cbAuthBuffer,
            StringBuilder pszUserName,
            ref int pcchlMaxUserName,
            StringBuilder pszDomainName,
            ref int pcchMaxDomainame,
            StringBuilder pszPassword,
            ref int pcchMaxPassword);

        [DllImport("credui.dll", CharSet = CharSet.Auto)]
        private static extern int CredUIPromptForWindowsCredentials(
            ref CREDUI_INFO notUsedHere,
            int authError,
            ref uint authPackage,
            IntPtr InAuthBuffer,
            uint InAuthBufferSize,
            out IntPtr refOutAuthBuffer,
            out uint refOutAuthBufferSize,
            ref bool fSave,
            int flags);

        
        /// <summary>
        /// Returns true with a filled credential when the prompt succeeds. Returns false with a
        /// null credential for any nonzero prompt result. Throws when the returned buffer cannot be
        /// unpacked. The prompt reads and writes the save flag.
        /// </summary>
        public static bool GetCredentialsVistaAndUp(string title, string message,
                out NetworkCredential credential, bool showSaveCheckBox, ref bool save) {
            int CREDUIWIN_GENERIC = 0x1;
            int CREDUIWIN_CHECKBOX = 0x2;

            CREDUI_INFO credui = new CREDUI_INFO();
            credui.pszCaptionText = title;
            credui.pszMessageText = message;
            credui.cbSize = Marshal.SizeOf(credui);
            uint authPackage = 0;
            IntPtr outCredBuffer = new IntPtr();
            uint outCredSize;

            // CREDUIWIN_GENERIC is always set; asking for the checkbox adds 0x2, so the flags
            // become 0x3.
            int flags = CREDUIWIN_GENERIC;
            if (showSaveCheckBox) {
                flags = flags | CREDUIWIN_CHECKBOX;
            }
            
            // No error code and no input buffer are passed, so the dialog opens with empty fields.
            int result = CredUIPromptForWindowsCredentials(ref credui,
                0,
                ref authPackage,
                IntPtr.Zero,
                0,
                out outCredBuffer,
                out outCredSize,
                ref save,
                flags);
            
            // Each output buffer holds 100 characters, and each matching count passed by reference
            // starts at that same size.
            var usernameBuf = new StringBuilder(100);
            var passwordBuf = new StringBuilder(100);
            var domainBuf = new StringBuilder(100);

            int maxUserName = 100;
            int maxDomain = 100;
            int maxPassword = 100;
            if (result == 0) //ERROR_SUCCESS 
            {
                if (CredUnPackAuthenticationBuffer(0, outCredBuffer, outCredSize, usernameBuf, ref maxUserName
                    , domainBuf, ref maxDomain, passwordBuf, ref maxPassword)) {
                    //clear the memory allocated by CredUIPromptForWindowsCredentials 
                    CoTaskMemFree(outCredBuffer);

                    credential = new NetworkCredential();
                    credential.UserName = usernameBuf.ToString();
                    credential.Password = passwordBuf.ToString();
                    credential.Domain = domainBuf.ToString();

                    return true;
                } else {
                    throw new Exception("CredUnPackAuthenticationBuffer failed");
                }
            } else {
                credential = null;
                return false;
            }
        }

    }
}
