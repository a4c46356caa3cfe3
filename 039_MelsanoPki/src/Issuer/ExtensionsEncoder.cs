/*
 * Builds the ASN.1 values of several X.509 extensions with BouncyCastle: CRL distribution points,
 * certificate policies, extended key usage, authority information access and qualified-certificate
 * statements. Each static method takes the issuer's own model objects (URIs, policies, flags,
 * access entries, statements) and returns an Asn1Encodable. The methods share no state apart from
 * the two access-method OID constants, so they can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using BC = Org.BouncyCastle;

namespace Melsano.Pki.Issuer
{
	internal class ExtensionsEncoder
	{
        /// <summary>
        /// Access-method OIDs that EncodeAuthorityInfoAccess writes into each AccessDescription.
        /// </summary>
        public static readonly string OidAccessDescriptionCAIssuers = "1.3.6.1.5.5.7.48.2";
        public static readonly string OidAccessDescriptionOcsp = "1.3.6.1.5.5.7.48.1";

        /// <summary>
        /// Wraps the single URI in a one-element list and reuses the list overload.
        /// </summary>
        public static Asn1Encodable EncodeDistPoints(Uri distPointUri)
        {
            return EncodeDistPoints(new List<Uri> { distPointUri });
        }

        public static Asn1Encodable EncodeDistPoints(List<Uri> distPointUris)
        {
            var distPoints = new List<DistributionPoint>();
            // Each URI becomes its own DistributionPoint holding only a full-name URI, with
            // reasons and CRL issuer left null; an empty list yields a CrlDistPoint with no
            // points.
            foreach (var uri in distPointUris)
            {
                distPoints.Add(new DistributionPoint(
                    new DistributionPointName(DistributionPointName.FullName, new Org.BouncyCastle.Asn1.X509.GeneralName(Org.BouncyCastle.Asn1.X509.GeneralName.UniformResourceIdentifier, uri.AbsoluteUri)),
                    null, null));
            }
            return new CrlDistPoint(distPoints.ToArray());
        }

		public static Asn1Encodable EncodeCertificatePolicies(List<CertificatePolicie> policies)
		{
			var v = new Asn1EncodableVector();
			foreach (var p in policies)
			{
				// p.Oid must be a dotted OID string, or this constructor throws.
				var id = new DerObjectIdentifier(p.Oid);
				DerSequence qualifiers = null;
				var vt = new Asn1EncodableVector();
				// The CPS qualifier is added before any user notices, so it always comes first
				// among the qualifiers.
				if (p.CpsUri != null)
				{
                    var qualifier = new PolicyQualifierInfo(PolicyQualifierID.IdQtCps, new DerIA5String(p.CpsUri.AbsoluteUri));
					vt.Add(qualifier);
				}
				// The null-conditional check treats a null notice list the same as an empty one.
				if (p.UserNotices?.Any() == true) 
				{
					foreach (string notice in p.UserNotices)
					{
						// Each notice becomes a separate user-notice qualifier whose body is a
						// sequence holding only the text as a UTF8String, with no notice
						// reference.
						var n = new PolicyQualifierInfo(PolicyQualifierID.IdQtUnotice, new DerSequence(new DerUtf8String(notice)));
						vt.Add(n);
					}
				}
				// With no CPS URI and no notices, qualifiers stay null, so PolicyInformation
				// carries only the OID instead of an empty qualifier sequence.
				if (vt.Count > 0)
				{
					qualifiers = new DerSequence(vt);
				}
				v.Add(new PolicyInformation(id, qualifiers));
			}
			return new DerSequence(v);
		}

        /// <summary>
        /// Each flag is tested on its own, so output order is fixed regardless of input: ServerAuth
        /// | ClientAuth gives clientAuth then serverAuth, and no set flags give an empty list.
        /// </summary>
        public static Asn1Encodable EncodeExtendedKeyUsage(ExtendedKeyUsage keyPurposes)
        {
            var keyUsages = new List<DerObjectIdentifier>();            
            if ((keyPurposes & ExtendedKeyUsage.ClientAuth) == ExtendedKeyUsage.ClientAuth)
            {
                keyUsages.Add(KeyPurposeID.IdKPClientAuth);
            }
            if ((keyPurposes & ExtendedKeyUsage.CodeSigning) == ExtendedKeyUsage.CodeSigning)
            {
                keyUsages.Add(KeyPurposeID.IdKPCodeSigning);
            }
            if ((keyPurposes & ExtendedKeyUsage.EmailProtection) == ExtendedKeyUsage.EmailProtection)
            {
                keyUsages.Add(KeyPurposeID.IdKPEmailProtection);
            }
            if ((keyPurposes & ExtendedKeyUsage.ServerAuth) == ExtendedKeyUsage.ServerAuth)
            {
                keyUsages.Add(KeyPurposeID.IdKPServerAuth);
            }
            if ((keyPurposes & ExtendedKeyUsage.TimeStamping) == ExtendedKeyUsage.TimeStamping)
            {
                keyUsages.Add(KeyPurposeID.IdKPTimeStamping);
            }
            if ((keyPurposes & ExtendedKeyUsage.DocumentSigning) == ExtendedKeyUsage.DocumentSigning)
            {
                // Document signing has no KeyPurposeID constant, so its OID comes from Oids.
                keyUsages.Add(new DerObjectIdentifier(Oids.ExtendedKeyUsageDocumentSigning));
            }
            // Fully qualified to tell BouncyCastle's ExtendedKeyUsage apart from the flags type
            // taken as the parameter.
            return new BC.Asn1.X509.ExtendedKeyUsage(keyUsages).ToAsn1Object();
        }

		public static Asn1Encodable EncodeAuthorityInfoAccess(List<AiaEntry> items)
		{
            var vector = new Asn1EncodableVector();
			foreach (var item in items)
			{
				string oid = string.Empty;
				switch (item.Type)
                {
                    case AiaTypes.CAIssuer: oid = OidAccessDescriptionCAIssuers; break;
                    case AiaTypes.Ocsp: oid = OidAccessDescriptionOcsp; break;
                    // Reached only for a value outside the two enum members, such as an integer
                    // cast to AiaTypes.
                    default: throw new Exception("invalid access description type: " + item.Type.ToString());
				}
                // AbsoluteUri throws for a relative Uri, so every entry needs an absolute URI.
                vector.Add(new AccessDescription(new DerObjectIdentifier(oid), new Org.BouncyCastle.Asn1.X509.GeneralName(Org.BouncyCastle.Asn1.X509.GeneralName.UniformResourceIdentifier, item.Uri.AbsoluteUri)));
			}
			return Org.BouncyCastle.Asn1.X509.AuthorityInformationAccess.GetInstance(new DerSequence(vector));
		}

		public static Asn1Encodable EncodeQCStatements(List<QualifiedCertificateStatement> statements)
		{
			// Each statement builds its own ASN.1 object, and the outer sequence keeps the list
			// order; an empty list gives an empty sequence.
			return new DerSequence(statements.Select<QualifiedCertificateStatement, Asn1Encodable>(o => o.GetAsn1Object()).ToArray());
		}
	}
}
