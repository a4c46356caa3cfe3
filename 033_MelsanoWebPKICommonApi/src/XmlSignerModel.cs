/*
 * Settable model of one XML signer, which pairs what was signed with the signer's certificate,
 * algorithm, policy, timestamps and validation results.
 */
using Melsano.Pki;
using Melsano.Pki.Xml;
using System;
using System.Collections.Generic;

namespace Melsano.WebPki.CommonApi
{
    public class XmlSignerModel
    {

        public string SignatureElementId { get; set; }

        public XmlSignedEntityTypes Type { get; set; }

        public XmlElementModel SignedElement { get; set; }

        public SignatureAlgorithmModel Signature { get; set; }
        public SignaturePolicyIdentifierModel SignaturePolicy { get; set; }
        public CertificateModel Certificate { get; set; }
        /// <summary>
        /// These nullable times, and IsValid below, stay null when unset rather than holding a
        /// default date or false.
        /// </summary>
        public DateTimeOffset? SigningTime { get; set; }
        public DateTimeOffset? CertifiedDateReference { get; set; }
        public List<CadesTimestampModel> Timestamps { get; set; }
        public ValidationResultsModel ValidationResults { get; set; }
        public DataObjectFormat DataObjectFormat { get; set; }
        public bool? IsValid { get; set; }
    }
}
