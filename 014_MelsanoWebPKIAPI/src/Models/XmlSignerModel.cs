/*
 * Describes one XML signer: signature element id, signed entity type and element, algorithm,
 * policy, certificate, optional signing time and certified date reference, timestamps, validation
 * results and a nullable validity flag.
 */
using Melsano.Pki.Xml;
using System;
using System.Collections.Generic;

namespace Melsano.WebPKI.API.Models {
    public class XmlSignerModel {
        public string SignatureElementId { get; set; }
        public XmlSignedEntityTypes Type { get; set; }
        public XmlElementModel SignedElement { get; set; }
        public SignatureAlgorithmModel Signature { get; set; }
        public SignaturePolicyIdentifierModel SignaturePolicy { get; set; }
        public CertificateModel Certificate { get; set; }
        public DateTimeOffset? SigningTime { get; set; }
        public DateTimeOffset? CertifiedDateReference { get; set; }
        public List<CadesTimestampModel> Timestamps { get; set; }
        public ValidationResultsModel ValidationResults { get; set; }
        public bool? IsValid { get; set; }
    }
}
