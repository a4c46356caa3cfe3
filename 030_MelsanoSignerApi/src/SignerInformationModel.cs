using Melsano.Signer.Api.Certificates;
using Melsano.Signer.Api.Signature;
using System;
using System.Collections.Generic;

namespace Melsano.Signer.Api
{

    /// <summary>
    /// Certificate and signer data taken from one signature. The meaning of several fields depends
    /// on whether the signature is ICP-Brasil or CPF.
    /// </summary>
    public class SignerModel
    {

        /// <summary>
        /// ICP-Brasil: subject name
        /// <para>CPF: CPF number</para>
        /// </summary>
        public string SubjectName { get; set; }

        /// <summary>
        /// E-mail address associated with the certificate.
        /// </summary>
        public string EmailAddress { get; set; }

        /// <summary>
        /// Related to the CA that issued certificate
        /// </summary>
        public string IssuerName { get; set; }

        /// <summary>
        /// ICP-Brasil: CPF number
        /// <para>CPF: CPF number</para>
        /// </summary>
        public string Identifier { get; set; }

        /// <summary>
        /// Identifier type of certificate signer
        /// </summary>
        public IdentifierTypes? IdentifierType { get; set; }

        /// <summary>
        /// ICP-Brasil: name of the company
        /// <para>CPF: signer name</para>
        /// </summary>
        public string CompanyName { get; set; }

        /// <summary>
        /// ICP-Brasil: CNPJ number
        /// <para>CPF: null</para>
        /// </summary>
        public string CompanyIdentifier { get; set; }

        /// <summary>
        /// Determina se esta assinatura foi realizada pelo fluxo eletrônico pois nesse caso o certificado do participante não é validado.
        /// </summary>
        public bool IsElectronic { get; set; }

        /// <summary>
        /// ICP-Brasil: informs if the signature is from TSA: true or false
        /// <para>CPF: false</para>
        /// </summary>
        public bool IsTimestamp { get; set; }

        /// <summary>
        /// Date and time of the document signature
        /// </summary>
        public DateTimeOffset? SigningTime { get; set; }

        /// <summary>
        /// Contains the thumbprint of the certificate used to sign (SHA256)
        /// </summary>
        public string CertificateThumbprint { get; set; }

        /// <summary>
        /// Collection of possible revocation or inclusion evidence of the signer or timestamp certificates
        /// in the revocation lists of the signature.
        /// </summary>
        public EvidencesModel Evidences { get; set; }

        /// <summary>
        /// Collection of attribute certificates from the certificate of signature.
        /// </summary>
        public List<AttributeCertificateInfoModel> AttributeCertificates { get; set; }

        /// <summary>
        /// Validation results obtained during the signature creation.
        /// </summary>
        public ValidationResultsModel ValidationResults { get; set; }

        /// <summary>
        /// Start date and time of the validity of the signature certificate
        /// </summary>
        public DateTimeOffset ValidityStart { get; set; }

        /// <summary>
        /// End date and time of the validity of the signature certificate
        /// </summary>
        public DateTimeOffset ValidityEnd { get; set; }

        /// <summary>
        /// Collection of the signature timestamps
        /// </summary>
        public List<TimestampModel> SignatureTimestamps { get; set; }

        /// <summary>
        /// Collection of the archive timestamps
        /// </summary>
        public List<TimestampModel> ArchiveTimestamps { get; set; }

    }

    /// <summary>
    /// One timestamp applied to a signature, with its issuer and the validity window of the
    /// timestamp certificate.
    /// </summary>
    public class TimestampModel
    {

        /// <summary>
        /// Related to the TSA that issued timestamp
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Date and time of the timestamp generation
        /// </summary>
        public DateTimeOffset GenTime { get; set; }

        /// <summary>
        /// Start date and time of the validity of the timestamp certificate
        /// </summary>
        public DateTimeOffset ValidityStart { get; set; }

        /// <summary>
        /// End date and time of the validity of the timestamp certificate
        /// </summary>
        public DateTimeOffset ValidityEnd { get; set; }
    }

}
