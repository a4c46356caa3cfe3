/*
 * Contract for the certificate side of the store: list certificates with keys, delete by
 * thumbprint, import a PKCS#12 bundle, attach a certificate to a key.
 */
using Melsano.Pki;
using System.Collections.Generic;

namespace Melsano.CrossPki.Abstractions
{
    public interface ICrossCertificateStore
    {
        List<PKCertificateWithKey> GetCertificatesWithKey();

        void RemoveCertificate(byte[] certificateThumbprint);

        List<PKCertificate> ImportPkcs12(byte[] pkcs12Content, string password);

        void ImportCertificate(PKCertificate certificate, string keyId);
    }
}
