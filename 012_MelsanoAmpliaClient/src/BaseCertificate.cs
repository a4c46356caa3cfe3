/*
 * Turns either of two server-side certificate models into one client-side certificate record. The
 * constructor taking CertificateModel reads subject, issuer, validity and distribution data
 * straight from the model, and it has no kind or format to copy. The constructor taking
 * CertificateBaseModel2 reads those same details from the model's nested Info object and copies
 * Kind and Format as well. Both constructors parse the serial number text into a BigInteger and
 * wrap subject and issuer in Name. Certificate and Certificate<TParameters> reach these
 * constructors through their own constructors.
 */
using System;
using System.Collections.Generic;
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.Certificates;
using Newtonsoft.Json;

namespace Melsano.Amplia.Client
{
    /// <summary>
    /// Information about a certificate.
    /// </summary>
    public class BaseCertificate
    {
        public Guid Id{ get; set; }
        public Guid CAId { get; set; }

        public Name SubjectName { get; set; }
        public string Alias { get; set; }
        public string EmailAddress { get; set; }

        public Name IssuerName { get; set; }
        public System.Numerics.BigInteger SerialNumber { get; set; }
        public DateTimeOffset ValidityStart { get; set; }
        public DateTimeOffset ValidityEnd { get; set; }
        public DateTimeOffset? DateRevoked { get; set; }

        /// <summary>
        /// Derived, not stored: a certificate counts as revoked exactly when a revocation date is
        /// present.
        /// </summary>
        public bool IsRevoked => DateRevoked.HasValue;

        public List<string> CrlDistributionPoints { get; set; }
        public List<string> OcspUris { get; set; }

        public byte[] Content { get; set; }

        public CertificateKinds Kind { get; set; }
        public CertificateFormats? Format { get; set; }

        public bool HasSignedAgreement { get; set; }

        public bool IsPendingApproval { get; set; }

        internal BaseCertificate(CertificateModel model)
        {
            Id = model.Id;
            CAId = model.CAId;
            Alias = model.Alias;
            SubjectName = new Name(model.SubjectName);
            EmailAddress = model.EmailAddress;
            IssuerName = new Name(model.IssuerName);
            // BigInteger.Parse reads the text as a decimal integer, so a null or non-numeric
            // serial throws and construction fails.
            SerialNumber = System.Numerics.BigInteger.Parse(model.SerialNumber);
            ValidityStart = model.ValidityStart;
            ValidityEnd = model.ValidityEnd;
            DateRevoked = model.DateRevoked;
            CrlDistributionPoints = model.CrlDistributionPoints;
            OcspUris = model.OcspUris;
            Content = model.Content;
            // The older model carries no kind or format, so fixed defaults are used here.
            Kind = CertificateKinds.Unspecified;
            Format = null;
#pragma warning disable 618
            HasSignedAgreement = model.HasSignedAgreement;
#pragma warning restore 618
            IsPendingApproval = model.IsPendingApproval;
        }

        internal BaseCertificate(CertificateBaseModel2 model)
        {
            Id = model.Id;
            CAId = model.CAId;
            Alias = model.Alias;
            // The newer model nests certificate details under Info, while Id, CAId, Alias, serial,
            // revocation date and content stay on the model itself.
            SubjectName = new Name(model.Info.SubjectName);
            EmailAddress = model.Info.EmailAddress;
            IssuerName = new Name(model.Info.IssuerName);
            SerialNumber = System.Numerics.BigInteger.Parse(model.SerialNumber);
            ValidityStart = model.Info.ValidityStart;
            ValidityEnd = model.Info.ValidityEnd;
            DateRevoked = model.DateRevoked;
            CrlDistributionPoints = model.Info.CrlDistributionPoints;
            OcspUris = model.Info.OcspUris;
            Content = model.Content;
            Kind = model.Kind;
            Format = model.Format;
#pragma warning disable 618
            HasSignedAgreement = model.HasSignedAgreement;
#pragma warning restore 618
            IsPendingApproval = model.IsPendingApproval;
        }
    }
}
