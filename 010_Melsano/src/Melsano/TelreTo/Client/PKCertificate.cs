/*
 * Copies the fields of a CertificateModel into read-only properties, and rebuilds the model's
 * nested issuer chain as a matching chain of PKCertificate objects.
 */
using System;
using Melsano.TelreTo.Api;

namespace Melsano.TelreTo.Client
{
    /// <summary>
    /// A certificate as the TelreTo API describes it (the API sends its fields, not its encoding), read from
    /// the <see cref="CertificateModel"/> of signers, signature preparations and authentications.
    /// </summary>
    public class PKCertificate
    {
        public NameModel SubjectName { get; }
        public string SubjectDisplayName { get; }
        public string SubjectIdentifier { get; }
        public string EmailAddress { get; }
        public NameModel IssuerName { get; }
        public string IssuerDisplayName { get; }
        public string SerialNumber { get; }
        public DateTimeOffset ValidityStart { get; }
        public DateTimeOffset ValidityEnd { get; }
        public string Thumbprint { get; }
        /// <summary>
        /// This is null when the model has no issuer. Otherwise it is a full PKCertificate with its
        /// own Issuer, so callers walk the chain until they reach null.
        /// </summary>
        public PKCertificate Issuer { get; }
        public PkiBrazilCertificateModel PkiBrazil { get; }

        /// <summary>
        /// The model must not be null, because reading its first property would throw a
        /// NullReferenceException.
        /// </summary>
        public PKCertificate(CertificateModel model)
        {
            SubjectName = model.SubjectName;
            SubjectDisplayName = model.SubjectDisplayName;
            SubjectIdentifier = model.SubjectIdentifier;
            EmailAddress = model.EmailAddress;
            IssuerName = model.IssuerName;
            IssuerDisplayName = model.IssuerDisplayName;
            SerialNumber = model.SerialNumber;
            ValidityStart = model.ValidityStart;
            ValidityEnd = model.ValidityEnd;
            Thumbprint = model.Thumbprint;
            PkiBrazil = model.PkiBrazil;
            // Recursion ends at the first model without an issuer. For example, leaf, intermediate
            // and root models give three linked objects, and the root's Issuer stays null.
            if (model.Issuer != null)
            {
                Issuer = new PKCertificate(model.Issuer);
            }
        }
    }
}
