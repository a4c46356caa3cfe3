/*
 * Writes issuing documents to a stream the caller supplies: a certificate agreement built from
 * order, CA, public key and validity, and a signature file.
 */
using System;
using System.Threading.Tasks;

using Melsano.Amplia.Site.Entities;
using Melsano.Pki;
using Certificate = Melsano.Amplia.Site.Entities.Certificate;

namespace Melsano.Amplia.Site.Services.Documents {
    public interface IDocumentGenerator {
        string CertificateAgreementContentType { get; }

        Task<string> GenerateCertificateAgreementAsync(System.IO.Stream outStream, Order order, CA ca, PublicKey publicKey, TimeSpan validity);

        Task GenerateAgreementSignatureFileAsync(System.IO.Stream outStream, Certificate certificate);
    }
}
