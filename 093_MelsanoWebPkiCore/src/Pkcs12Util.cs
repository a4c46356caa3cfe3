/*
 * Tests PKCS#12 content against a password and, when needed, asks the user for one until the
 * content opens. Check classifies each load attempt. GetUserPasswordAsync first tries an empty
 * password and otherwise loops on the password dialog. LoadAskingForPassword tries an empty
 * password, prompts only if that load fails, then loads the store with the password it obtained.
 */
using Melsano.Pki.Stores;
using Melsano.WebPkiCore.Api;
using Melsano.WebPkiCore.Gui;
using System;
using System.Threading.Tasks;
using Melsano.WebPki.CommonApi;
using Melsano.Pki;

namespace Melsano.WebPkiCore
{
    public static class Pkcs12Util
    {
        public static Pkcs12CheckStatus Check(byte[] pkcs12Content, string password)
        {
            var ex = default(Exception);
            return Check(pkcs12Content, password, out ex);
        }

        public static Pkcs12CheckStatus Check(byte[] pkcs12Content, string password, out Exception ex)
        {
            ex = null;

            try
            {
                // A null password is treated as an empty one.
                Pkcs12CertificateStore.Load(pkcs12Content, password ?? string.Empty);                

                return Pkcs12CheckStatus.Good;
            }
            catch (IncorrectPinException)
            {
                return Pkcs12CheckStatus.WrongPassword;
            }
            catch (Exception err)
            {
                ex = err;

                // A duplicate-attribute IOException is recognized only by its message text, so if
                // that text differs the result is InvalidPkcs12 instead.
                if (err is System.IO.IOException ioEx && ioEx.Message.Contains("attempt to add existing attribute", StringComparison.OrdinalIgnoreCase))
                    return Pkcs12CheckStatus.CertBagAttributeFailure;

                return Pkcs12CheckStatus.InvalidPkcs12;
            }
        }

        public static async Task<string> GetUserPasswordAsync(byte[] pkcs12Content, string dialogTitle = null)
        {
            var password = string.Empty;
            var ex = default(Exception);
            var status = Check(pkcs12Content, password, out ex);

            // Content that opens with an empty password returns it without prompting; any other
            // status, InvalidPkcs12 included, still leads to the dialog.
            if (status == Pkcs12CheckStatus.Good)
            {
                return password;
            }

            var wrongPassword = false;

            while (true)
            {
                // After a wrong password the dialog shows a warning label; the first prompt has
                // none.
                var label = wrongPassword ? Localization.GetString(Localization.Messages.WrongPassword) : null;

                password = await UserInterface.GetPasswordAsync(dialogTitle ?? Localization.GetString(Localization.Messages.PasswordTitle),
                                                               label, Localization.GetString(Localization.Messages.EnterPassword));
                
                status = Check(pkcs12Content, password, out ex);

                switch (status)
                {
                    // Content that is not readable PKCS#12 ends the loop with an error, since no
                    // password would help; only WrongPassword loops again.
                    case Pkcs12CheckStatus.InvalidPkcs12:
                    case Pkcs12CheckStatus.CertBagAttributeFailure:
                        Logger.Error($"Error decoding PKCS#12: {ex}");
                        throw new WebPkiException("Invalid PKCS#12 file", ex, ErrorCodes.not_pkcs12_file);

                    case Pkcs12CheckStatus.Good:
                        return password;

                    case Pkcs12CheckStatus.WrongPassword:
                        wrongPassword = true;
                        break;
                }
            }
        }

        public static Pkcs12CertificateStore LoadAskingForPassword(byte[] pkcs12Content, PKCertificate certificate = null)
        {
            try
            {
                return Pkcs12CertificateStore.Load(pkcs12Content, string.Empty);
            }
            catch
            {
            }

            var label = certificate == null ? Localization.GetString(Localization.Messages.PasswordTitle) :
                string.Format(Localization.GetString(Localization.Messages.PfxPasswordSign), certificate.SubjectDisplayName);
            // Blocks the calling thread until the async dialog returns.
            var password = GetUserPasswordAsync(pkcs12Content, label).GetAwaiter().GetResult();

            return Pkcs12CertificateStore.Load(pkcs12Content, password);

        }
    }
}
