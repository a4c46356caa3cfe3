using System;
using System.Security.Cryptography.X509Certificates;

namespace Melsano.InternalBC
{
    /// <summary>
    /// Helpers for PKCS#12 files whose bag attributes BouncyCastle refuses (e.g. an attribute given
    /// twice with different values).
    /// </summary>
    public static class Pkcs12PermissiveUtil
    {
        /// <summary>
        /// Whether the load failure (or one of its causes) is BouncyCastle's refusal of a bag
        /// attribute.
        /// </summary>
        public static bool CheckAttributeException(Exception e)
        {
            for (; e != null; e = e.InnerException)
            {
                if ((e.Message ?? string.Empty).IndexOf("attribute", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads the keys and certificates with the platform's PKCS#12 reader, which keeps no bag
        /// attributes, and writes them again under the same password.
        /// </summary>
        public static byte[] Fix(byte[] pkcs12, string password)
        {
            var collection = X509CertificateLoader.LoadPkcs12Collection(pkcs12, password, X509KeyStorageFlags.Exportable);
            return collection.Export(X509ContentType.Pkcs12, password);
        }
    }
}
