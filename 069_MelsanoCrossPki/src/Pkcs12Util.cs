/*
 * Checks, repairs and re-encrypts PKCS#12 bundles. CheckPassword and Check both attempt a full
 * load with Pkcs12CertificateStore and treat a null password as empty; CheckPassword only reports
 * whether the password was accepted and lets other errors escape, while Check maps every outcome
 * to a Pkcs12CheckStatus. A CertBagAttributeFailure result can be passed to
 * FixCertAttributeFailure, which returns the repaired bytes or null. ChangePassword reopens the
 * bundle with BouncyCastle and saves it under the new password.
 */
using System;
using System.IO;
using System.Linq;

using Melsano.InternalBC;
using Melsano.Pki;
using Melsano.Pki.Stores;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;

namespace Melsano.CrossPki
{
    public static class Pkcs12Util
    {
        public static bool CheckPassword(byte[] pkcs12, string password)
        {
            try
            {
                Pkcs12CertificateStore.Load(pkcs12, password ?? string.Empty);
                return true;
            }
            catch (IncorrectPinException)
            {
                return false;
            }
            catch (Exception)
            {
                // Errors other than a wrong password, such as malformed input, reach the caller.
                throw;
            }
        }

        public static Pkcs12CheckStatus Check(byte[] pkcs12, string password)
        {
            try
            {
                Pkcs12CertificateStore.Load(pkcs12, password ?? string.Empty);

                return Pkcs12CheckStatus.Good;
            }
            catch (IncorrectPinException)
            {
                return Pkcs12CheckStatus.WrongPassword;
            }
            catch (Exception e)
            {
                // Non-password failures split into a certificate-bag attribute problem, which
                // FixCertAttributeFailure may repair, and anything else.
                if (Pkcs12PermissiveUtil.CheckAttributeException(e))
                {
                    return Pkcs12CheckStatus.CertBagAttributeFailure;
                }
                else
                {
                    return Pkcs12CheckStatus.InvalidPkcs12;
                }
            }
        }

        public static byte[] FixCertAttributeFailure(byte[] pkcs12Content, string password)
        {
            try
            {
                return Pkcs12PermissiveUtil.Fix(pkcs12Content, password);
            }
            catch
            {
                // ignored
            }

            // Null means the repair threw, so callers must check for it.
            return null;
        }

        public static byte[] ChangePassword(byte[] pkcs12, string password, string newPassword)
        {
            using (var inputStream = new MemoryStream(pkcs12))
            {
                var store = new Pkcs12StoreBuilder().Build();
                // A wrong password throws here; nothing catches it.
                store.Load(inputStream, (password ?? string.Empty).ToCharArray());
                using (var memoryStream = new MemoryStream())
                {
                    // A fresh SecureRandom supplies new salts, so each save gives different bytes
                    // even for the same password.
                    store.Save(memoryStream, (newPassword ?? string.Empty).ToArray(), new Org.BouncyCastle.Security.SecureRandom());
                    
                    return memoryStream.ToArray();
                }
            }
        }
    }

    public enum Pkcs12CheckStatus
    {
        Good,
        InvalidPkcs12,
        WrongPassword,
        CertBagAttributeFailure
    }
}
