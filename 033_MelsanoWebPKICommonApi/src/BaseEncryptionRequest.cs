namespace Melsano.WebPki.CommonApi
{
    /// <summary>
    /// Base class for encryption requests
    /// </summary>
    public class BaseEncryptionRequest
    {
        /// <summary>
        /// Gets or sets the bytes containing the certificate thumbprint in the
        /// store
        /// </summary>
        public byte[] CertificateThumbprint { get; set; }

        /// <summary>
        /// If Pkcs11Module property is used, gets or sets the identifier of the
        /// private key to be used.
        /// </summary>
        public string PrivateKeyId { get; set; }

        /// <summary>
        /// Gets or sets the PKCS #11 module path. If informed, the operation
        /// must be performed on a PKCS #11 device. Leave this property undefined
        /// to perform the operation without a PKCS #11 device.
        /// </summary>
        public string Pkcs11Module { get; set; }

        /// <summary>
        /// If Pkcs11Module is used, gets or sets the device serial number to
        /// identify which device should be used.
        /// </summary>
        public string TokenSerialNumber { get; set; }

        /// <summary>
        /// Parameters to the encryption operation
        /// </summary>
        public EncryptionPadding Parameters { get; set; }

        /// <summary>
        /// Data to be encrypted
        /// </summary>
        public byte[] Data { get; set; }
    }
}
