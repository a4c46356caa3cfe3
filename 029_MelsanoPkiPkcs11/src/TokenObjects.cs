using Net.Pkcs11Interop.Common;
using System;
using System.Security.Cryptography;
using High = Net.Pkcs11Interop.HighLevelAPI;

namespace Melsano.Pki.Pkcs11
{
    /// <summary>
    /// An object stored inside a token.
    /// </summary>
    public class TokenObject
    {
        /// <summary>
        /// The handle is valid only inside the token session that found the object.
        /// </summary>
        internal High.IObjectHandle Handle { get; set; }

        /// <summary>
        /// ID of the token object.
        /// </summary>
        public byte[] Id { get; internal set; }

        /// <summary>
        /// The label as read from the token; it may be shared by several objects.
        /// </summary>
        public string Label { get; internal set; }
    }

    /// <summary>
    /// A PKCS#11 object representing a certificate.
    /// </summary>
    public class TokenCertificate : TokenObject
    {
        /// <summary>
        /// The DER-encoded certificate value.
        /// </summary>
        public PKCertificate Certificate { get; internal set; }
    }

    /// <summary>
    /// Base class for key objects; Type holds the PKCS#11 key type reported by the token.
    /// </summary>
    public class TokenKey : TokenObject
    {
        /// <summary>
        /// Encrypt and VerifyHash report this value when they reject a key type.
        /// </summary>
        public CKK Type { get; internal set; }
    }

    /// <summary>
    /// A PKCS#11 object representing a private key. 
    /// </summary>
    public class TokenPrivateKey : TokenKey
    {
    }

    /// <summary>
    /// Holds the RSA public parameters read from the token, so software encryption and verification
    /// work without a separate public key.
    /// </summary>
    public class TokenRsaPrivateKey : TokenPrivateKey
    {
        /// <summary>
        /// Only public parameters belong here; the CSPs import it into a software RSA instance.
        /// </summary>
        public RSAParameters PublicParameters { get; set; }
    }

    /// <summary>
    /// A PKCS#11 object representing a secret key.
    /// </summary>
    public class TokenSecretKey : TokenKey
    {
    }
}
