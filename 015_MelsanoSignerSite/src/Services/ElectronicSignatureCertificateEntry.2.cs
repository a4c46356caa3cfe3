/*
 * Holds a certificate's raw bytes together with its private key bytes in encrypted form.
 */
using System.Security.Cryptography;

namespace Melsano.Signer.Site.Services;

public class ElectronicSignatureCertificateEntry
{
    public byte[] Certificate { get; set; }
    public byte[] EncryptedPrivateKey { get; set; }
}
