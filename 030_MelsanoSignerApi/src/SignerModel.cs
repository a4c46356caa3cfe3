/*
 * Flat view of one signer of a signed document, combining identity, company and certificate data
 * with evidences, validation results and the timestamps attached to the signature.
 */
using Melsano.Signer.Api.Certificates;
using Melsano.Signer.Api.Signature;
using System;
using System.Collections.Generic;

namespace Melsano.Signer.Api
{
    public class SignerModel
    {
        public string SubjectName { get; set; }

        public string SocialName { get; set; }

        public string EmailAddress { get; set; }

        public string IssuerName { get; set; }

        public string Identifier { get; set; }

        public IdentifierTypes? IdentifierType { get; set; }

        public string CompanyName { get; set; }

        public string CompanyIdentifier { get; set; }

        public bool IsElectronic { get; set; }

        public bool IsTimestamp { get; set; }

        /// <summary>
        /// Nullable, so it can be absent, whereas ValidityStart and ValidityEnd always hold a
        /// value.
        /// </summary>
        public DateTimeOffset? SigningTime { get; set; }

        public string CertificateThumbprint { get; set; }

        public EvidencesModel Evidences { get; set; }

        public List<AttributeCertificateInfoModel> AttributeCertificates { get; set; }

        /// <summary>
        /// Its IsValid reads Errors and IndeterminateItens, so a filled model should set both lists
        /// to non-null values.
        /// </summary>
        public ValidationResultsModel ValidationResults { get; set; }

        public DateTimeOffset ValidityStart { get; set; }

        public DateTimeOffset ValidityEnd { get; set; }

        /// <summary>
        /// Signature timestamps and archive timestamps are kept in separate lists of the same
        /// TimestampModel type.
        /// </summary>
        public List<TimestampModel> SignatureTimestamps { get; set; }

        public List<TimestampModel> ArchiveTimestamps { get; set; }
    }
}
