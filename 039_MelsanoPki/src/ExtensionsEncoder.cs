/*
 * Turns the library's own descriptions of certificate and CRL extensions into BouncyCastle ASN.1
 * structures, with one public method per extension: CRL distribution points, issuing distribution
 * point, certificate policies, extended key usage, authority information access and QC statements.
 * The two distribution-point encoders share createDistPointFullNameUri, which wraps a URI as a
 * full-name GeneralName. The issuing distribution point also uses reasonFlagsFromEnum to build its
 * reason bit string. Each method is stateless and returns an Asn1Encodable built from its inputs
 * alone.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using System;
using System.Collections.Generic;
using System.Linq;
using BC = Org.BouncyCastle;

namespace Melsano.Pki
{
    internal class ExtensionsEncoder
    {

        /// <summary>
        /// Access-method OIDs that EncodeAuthorityInfoAccess places in each AccessDescription,
        /// chosen by the entry type.
        /// </summary>
        public static readonly string OidAccessDescriptionCAIssuers = t.A(1626016516);
        public static readonly string OidAccessDescriptionOcsp = t.A(1626055667);

        public static Asn1Encodable EncodeCrlDistributionPoints(Uri uri)
        {
            // Wraps the single URI in a list so both overloads produce the same structure.
            return EncodeCrlDistributionPoints(new List<Uri>() { uri });
        }

        public static Asn1Encodable EncodeCrlDistributionPoints(IEnumerable<Uri> uris)
        {
            var distPoints = new List<DistributionPoint>();
            // Each URI becomes its own DistributionPoint carrying only a full name, with the
            // reasons and CRL issuer fields left absent. An empty sequence yields a CrlDistPoint
            // with no points.
            foreach (var uri in uris)
            {
                distPoints.Add(new DistributionPoint(
                    createDistPointFullNameUri(uri),
                    null,
                    null));
            }
            return new CrlDistPoint(distPoints.ToArray());
        }

        public static Asn1Encodable EncodeIssuingDistributionPoint(Uri uri,
            DistributionPointConstraints constraints,
            bool onlyContainsAuthorityCert = false,
            IEnumerable<RevocationReasons> onlySomeReasons = null)
        {
            if (uri == null) throw new ArgumentNullException(nameof(uri));

            // The constraints value is compared against three members, so at most one of the user,
            // CA and attribute certificate booleans is true; any other value sets none. A null
            // onlySomeReasons leaves the reasons field absent, unlike an empty list, which encodes
            // zero flags.
            return new IssuingDistributionPoint(
                createDistPointFullNameUri(uri),
                (constraints == DistributionPointConstraints.OnlyContainsUserCerts),
                (constraints == DistributionPointConstraints.OnlyContainsCACerts),
                reasonFlagsFromEnum(onlySomeReasons),
                onlyContainsAuthorityCert,
                (constraints == DistributionPointConstraints.OnlyContainsAttributeCerts)
                );
        }

        public static Asn1Encodable EncodeCertificatePolicies(IEnumerable<CertificatePolicyEntry> policies)
        {
            var policyInformationVector = new Asn1EncodableVector();
            foreach (var policy in policies)
            {
                // The policy OID string must be a valid dotted OID, or the DerObjectIdentifier
                // constructor throws.
                var oid = new DerObjectIdentifier(policy.Oid);


                DerSequence qs = null;

                Asn1EncodableVector qualifiers = new Asn1EncodableVector();

                // Qualifiers are added in a fixed order: the CPS pointer first, then each user
                // notice in the order given.
                if (policy.CpsUri != null)
                {
                    var qualifierInfo = new PolicyQualifierInfo(PolicyQualifierID.IdQtCps, new DerIA5String(policy.CpsUri.AbsoluteUri));
                    qualifiers.Add(qualifierInfo);
                }

                if (policy.UserNotices?.Any() == true)
                {
                    foreach (var userNotice in policy.UserNotices)
                    {
                        // Each notice is encoded as a UserNotice sequence holding only explicit
                        // text as a UTF8String, with no notice reference.
                        var qualifierInfo = new PolicyQualifierInfo(PolicyQualifierID.IdQtUnotice,
                            new DerSequence(new DerUtf8String(userNotice)));
                        qualifiers.Add(qualifierInfo);
                    }
                }

                // With no qualifiers the field stays null, so the PolicyInformation is encoded
                // with just its OID rather than an empty sequence.
                if (qualifiers.Count > 0)
                {
                    qs = new DerSequence(qualifiers);
                }

                policyInformationVector.Add(new PolicyInformation(oid, qs));
            }
            return new DerSequence(policyInformationVector);
        }

        public static Asn1Encodable EncodeExtendedKeyUsage(ExtendedKeyUsage eku)
        {
            var ids = new List<KeyPurposeID>();
            // Each flag is tested with a full-mask comparison, and the key purposes are emitted in
            // this order whatever order the flags were combined in. No flags set gives an empty
            // sequence.
            if ((eku & ExtendedKeyUsage.ClientAuth) == ExtendedKeyUsage.ClientAuth)
                ids.Add(KeyPurposeID.IdKPClientAuth);
            if ((eku & ExtendedKeyUsage.CodeSigning) == ExtendedKeyUsage.CodeSigning)
                ids.Add(KeyPurposeID.IdKPCodeSigning);
            if ((eku & ExtendedKeyUsage.EmailProtection) == ExtendedKeyUsage.EmailProtection)
                ids.Add(KeyPurposeID.IdKPEmailProtection);
            if ((eku & ExtendedKeyUsage.ServerAuth) == ExtendedKeyUsage.ServerAuth)
                ids.Add(KeyPurposeID.IdKPServerAuth);
            if ((eku & ExtendedKeyUsage.TimeStamping) == ExtendedKeyUsage.TimeStamping)
                ids.Add(KeyPurposeID.IdKPTimeStamping);

            return new BC.Asn1.X509.ExtendedKeyUsage(ids).ToAsn1Object();
        }

        private static DistributionPointName createDistPointFullNameUri(Uri uri)
        {
            if (uri == null) throw new ArgumentNullException(nameof(uri));

            // AbsoluteUri throws InvalidOperationException for a relative URI, so only absolute
            // URIs can be encoded.
            return new DistributionPointName(DistributionPointName.FullName,
                new BC.Asn1.X509.GeneralNames(new BC.Asn1.X509.GeneralName(BC.Asn1.X509.GeneralName.UniformResourceIdentifier, uri.AbsoluteUri)));
        }

        private static ReasonFlags reasonFlagsFromEnum(IEnumerable<RevocationReasons> onlySomeReasons)
        {
            // Null means the field is omitted; an empty list instead returns flags with no bits
            // set.
            if (onlySomeReasons == null) return null;

            var flags = 0;
            foreach (var reason in onlySomeReasons)
            {
                switch (reason)
                {
                    // Unspecified has no reason bit and is mapped to the Unused bit. RemoveFromCRL
                    // and any other value match no case and are dropped, and repeats just OR the
                    // same bit again.
                    case RevocationReasons.Unspecified:
                        flags = flags | ReasonFlags.Unused;
                        break;
                    case RevocationReasons.KeyCompromise:
                        flags = flags | ReasonFlags.KeyCompromise;
                        break;
                    case RevocationReasons.CACompromise:
                        flags = flags | ReasonFlags.CACompromise;
                        break;
                    case RevocationReasons.AffiliationChanged:
                        flags = flags | ReasonFlags.AffiliationChanged;
                        break;
                    case RevocationReasons.Superseded:
                        flags = flags | ReasonFlags.Superseded;
                        break;
                    case RevocationReasons.CessationOfOperation:
                        flags = flags | ReasonFlags.CessationOfOperation;
                        break;
                    case RevocationReasons.CertificateHold:
                        flags = flags | ReasonFlags.CertificateHold;
                        break;
                    case RevocationReasons.PrivilegeWithdrawn:
                        flags = flags | ReasonFlags.PrivilegeWithdrawn;
                        break;
                    case RevocationReasons.AACompromise:
                        flags = flags | ReasonFlags.AACompromise;
                        break;
                }
            }
            return new ReasonFlags(flags);
        }

        public static Asn1Encodable EncodeAuthorityInfoAccess(IEnumerable<AuthorityInfoAccessEntry> entries)
        {
            var stackAccessDescription = new Asn1EncodableVector();

            foreach (var entry in entries)
            {
                var accessMethodOid = string.Empty;
                // Only CA issuer and OCSP entries are accepted; any other type throws with the
                // type appended to the message.
                switch (entry.Type)
                {
                    case AuthorityInfoAccessTypes.CAIssuer:
                        accessMethodOid = OidAccessDescriptionCAIssuers;
                        break;
                    case AuthorityInfoAccessTypes.Ocsp:
                        accessMethodOid = OidAccessDescriptionOcsp;
                        break;
                    default:
                        throw new Exception(t.A(1625973549) + entry.Type);
                }
                stackAccessDescription.Add(new AccessDescription(new DerObjectIdentifier(accessMethodOid),
                    new BC.Asn1.X509.GeneralName(BC.Asn1.X509.GeneralName.UniformResourceIdentifier, entry.Uri.AbsoluteUri)));
            }
            // The vector is wrapped in a sequence and parsed back through GetInstance to yield a
            // typed AuthorityInformationAccess.
            return BC.Asn1.X509.AuthorityInformationAccess.GetInstance(new DerSequence(stackAccessDescription));
        }

        public static Asn1Encodable EncodeQCStatements(List<QualifiedCertificateStatement> qcStatements)
        {
            // Statements keep their list order; a null list throws ArgumentNullException from
            // Select.
            return new DerSequence(qcStatements.Select(it => it.GetAsn1Object()).ToArray());
        }
    }
}
