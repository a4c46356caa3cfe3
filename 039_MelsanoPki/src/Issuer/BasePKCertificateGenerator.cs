using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Melsano.Pki.Asn1;
using Melsano.Pki.Util.Licensing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using BC = Org.BouncyCastle;

namespace Melsano.Pki.Issuer {
    /// <summary>
    /// Holds common properties for the certificate generators.
    /// </summary>
    public abstract class BasePKCertificateGenerator {

        /// <summary>
        /// Gets or sets the name of the certificate subject.
        /// </summary>
        public Name SubjectName {
            get; set;
        }

        /// <summary>
        /// Gets or sets the start of the certificate validity period.
        /// </summary>
        public DateTimeOffset? ValidityStart {
            get; set;
        }

        /// <summary>
        /// Gets or sets the end of the certificate validity period.
        /// </summary>
        public DateTimeOffset? ValidityEnd {
            get; set;
        }

        /// <summary>
        /// Gets or sets a boolean indicating if certificate should contain
        /// the authority key identifier extension.
        /// </summary>
        public bool IncludeAuthorityKeyId {
            get; set;
        }

        /// <summary>
        /// Gets or sets a boolean indicating if certificate should contain
        /// the subject key identifier extension.
        /// </summary>
        public bool IncludeSubjectKeyId {
            get; set;
        }

        /// <summary>
        /// Gets or sets a boolean indicating if the `basicConstraints` extension
        /// should be marked as critical when the generated certificate is an
        /// end-entity certificate. Usually when there is no KeyUsage extension in
        /// the certificate, its EKU does not permit signing, and cA == false, then
        /// this flag must be true.
        /// </summary>
        public bool EndEntityBasicConstraintsCritical {
            get; set;
        }

        /// <summary>
        /// Gets or sets a boolean indicating if the certificate ExtendedKeyUsage extension
        /// should be marked as critical. If ExtendedKeyUsage flags include
        /// ExtendedKeyUsage.Any then this flag must be false.
        /// </summary>
        public bool ExtendedKeyUsageCritical {
            get; set;
        }

        /// <summary>
        /// Gets or sets a boolean indicating if the certificate qcStatements extension should be
        /// marked as critical. This flag must be true when the statements might alter the
        /// relying party semantics, e.g. qcEuLimitValue, qcTypeEsign.
        /// </summary>
        public bool QualifiedCertificateStatementsCritical {
            get; set;
        }

        /// <summary>
        /// Gets or sets a boolean indicating if the certificate is a CA that does not accept
        /// subordinates.
        /// </summary>
        public bool IsFinalCA {
            get; set;
        }

        /// <summary>
        /// Gets or sets a boolean indicating if the certificate won't have an issuer. In this case,
        /// the generated certificate's issuer will be the same as its subject.
        /// </summary>
        public bool IsSelfSigned {
            get; set;
        }

        /// <summary>
        /// Gets or sets the serial number of the generated certificate. If it is not set a random
        /// 128-bit serial number will be used instead.
        /// </summary>
        public BigInteger? SerialNumber {
            get; set;
        }

        /// <summary>
        /// Gets or sets the certificate signature algorithm.
        /// </summary>
        public SignatureAlgorithm SignatureAlgorithm {
            get; set;
        }

        /// <summary>
        /// Gets or sets the certificate keyUsage extension value. If null (the default), the extension will
        /// not be present in the generated certificate.
        /// </summary>
        public KeyUsage? KeyUsage {
            get; set;
        }

        /// <summary>
        /// Gets or sets the certificate extendedKeyUsage extension value. If null (the default), the extension
        /// will not be present in the generated certificate.
        /// </summary>
        public ExtendedKeyUsage? ExtendedKeyUsage {
            get; set;
        }

        /// <summary>
        /// Gets or sets an initialized SAN (Subject Alternative Name) extension encoding.
        /// </summary>
        public ISanEncoding SanFields {
            get; set;
        }

        /// <summary>
        /// Gets or sets the type of the generated certificate, determining the necessary extensions to be
        /// defined.
        /// </summary>
        public CertificateChainLevels CertificateLevel {
            get; set;
        }

        /// <summary>
        /// Gets or sets the Certificate Signing Request, with the public-key and information to be set
        /// in the generated certificate's subject.
        /// </summary>
        public string Csr {
            get; set;
        }

        internal PKCertificate IssuerCertificate {
            get; set;
        }

        internal List<AuthorityInfoAccessEntry> AuthorityInformationAccess {
            get; set;
        }

        internal List<Uri> CrlDistributionPoints {
            get; set;
        }

        internal List<CertificatePolicyEntry> CertificatePolicies {
            get; set;
        }

        internal List<QualifiedCertificateStatement> QualifiedCertificateStatements {
            get; set;
        }

        internal List<X509Extension> CustomExtensions {
            get; set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BasePKCertificateGenerator"/> class.
        /// </summary>
        public BasePKCertificateGenerator() {
            // The license is checked at construction and again on each generation call.
            LicenseManager.Check(Features.CA);
            // Every list starts empty, so the ListAny checks during generation run on an existing
            // list. Assigning one of these lists to null would break that.
            this.CrlDistributionPoints = new List<Uri>();
            this.CertificatePolicies = new List<CertificatePolicyEntry>();
            this.QualifiedCertificateStatements = new List<QualifiedCertificateStatement>();
            this.AuthorityInformationAccess = new List<AuthorityInfoAccessEntry>();
            this.CustomExtensions = new List<X509Extension>();
        }

        /// <summary>
        /// Adds a certificate policy to the certificate generated.
        /// </summary>
        /// <param name="policyOid">The policy identifier.</param>
        /// <param name="cpsUri">The CPS URI, if applicable.</param>
        public void AddCertificatePolicy(string policyOid, Uri cpsUri)
                => AddCertificatePolicy(policyOid, cpsUri, null);

        /// <summary>
        /// Adds a certificate policy to the certificate generated.
        /// </summary>
        /// <param name="policyOid">The policy identifier.</param>
        public void AddCertificatePolicy(string policyOid)
                => AddCertificatePolicy(policyOid, null, null);

        /// <summary>
        /// Adds a certificate policy to the certificate generated.
        /// </summary>
        /// <param name="policyOid">The policy identifier.</param>
        /// <param name="cpsUri">The CPS URI, if applicable.</param>
        /// <param name="userNotices">The user notices to be displayed to a user of the certificate.</param>
        public void AddCertificatePolicy(string policyOid, Uri cpsUri, IEnumerable<string> userNotices) {
            this.CertificatePolicies.Add(new CertificatePolicyEntry {
                Oid = policyOid,
                CpsUri = cpsUri,
                UserNotices = userNotices
            });
        }

        /// <summary>
        /// Adds a qualified certificate statement to the certificate generated.
        /// </summary>
        /// <param name="statement">The qualified certificate statement.</param>
        public void AddQualifiedCertificateStatement(QualifiedCertificateStatement statement)
                => this.QualifiedCertificateStatements.Add(statement);

        /// <summary>
        /// Sets the certificate starting validity to PkiTimeProvider.Now and the ending validity to
        /// the starting validity plus the specified property.
        /// </summary>
        /// <param name="span">The validity duration of the certificate to be generated.</param>
        public void SetStartAndEndValidityFromNow(TimeSpan span) {
            this.ValidityStart = PkiTimeProvider.Now;
            // The end is computed from the start that was just stored, so both values come from a
            // single clock reading.
            this.ValidityEnd = this.ValidityStart.Value + span;
        }

        /// <summary>
        /// Adds the Uri from a the certificate issuer's certificate to the certificate generated.
        /// </summary>
        /// <param name="issuersUri">The certificate issuer's certificate Uri.</param>
        public void AddIssuerCertificateUri(Uri issuersUri) {
            this.AuthorityInformationAccess.Add(new AuthorityInfoAccessEntry {
                Uri = issuersUri,
                Type = AuthorityInfoAccessTypes.CAIssuer
            });
        }

        /// <summary>
        /// Adds the Uri of an OCSP responder related to the issuer of to the certificate generated.
        /// </summary>
        /// <param name="ocspUri">The issuer's OCSP responder Uri</param>
        public void AddIssuerOcspUri(Uri ocspUri) {
            this.AuthorityInformationAccess.Add(new AuthorityInfoAccessEntry {
                Uri = ocspUri,
                Type = AuthorityInfoAccessTypes.Ocsp
            });
        }

        /// <summary>
        /// Adds a Uri representing a CRL distribution point of the certificate issuer to the certificate generated.
        /// </summary>
        /// <param name="uri">The CRL distribution point Uri.</param>
        public void AddCrlDistributionPoint(Uri uri) => this.CrlDistributionPoints.Add(uri);

        /// <summary>
        /// Adds a custom X.509 Extension to the certificate generated.
        /// </summary>
        /// <typeparam name="T">The type of the extension value.</typeparam>
        /// <param name="oid">The OID of the extension.</param>
        /// <param name="isCritical">A boolean indicating if the extension should be marked as critical.</param>
        /// <param name="value">The value of the extension.</param>
        public void AddCustomExtension<T>(string oid, bool isCritical, T value) {
            // The value is DER-encoded at the time it is added, so later changes to the object are
            // not reflected.
            var encodedValue = Asn1Util.DerEncode(value);
            this.AddRawCustomExtension(oid, isCritical, encodedValue);
        }

        /// <summary>
        /// Adds a custom X.509 Extension to the certificate generated.
        /// </summary>
        /// <param name="oid">The OID of the extension.</param>
        /// <param name="isCritical">A boolean indicating if the extension should be marked as critical.</param>
        /// <param name="encodedValue">The DER-encoded value of the extension.</param>
        public void AddRawCustomExtension(string oid, bool isCritical, byte[] encodedValue) {
            this.CustomExtensions.Add(new X509Extension(oid, isCritical, encodedValue));
        }

        internal TbsCertificateStructure TbsCert;

        internal void GenerateTbsCertificate() {
            LicenseManager.Check(Features.CA);

            // check paremeters

            checkParameters();

            // decode CSR

            var csr = Melsano.Pki.Csr.Decode(this.Csr);

            // verify the CSR

            if (!csr.Verify()) {
                // The CSR signature must verify before its public key is placed in the
                // certificate.
                throw new InvalidCsrException(t.A(1625922183));
            }

            // get SPKI (to be injected in the certificate) from the CSR

            var subjectPublicKeyInfo = csr.SubjectPublicKeyInfo;

            // generate the certificate

            var certGen = new V3TbsCertificateGenerator();

			// serial number
            DerInteger serialNumber = null;
			if (this.SerialNumber != null) {
				// A caller-supplied serial is used as is; nothing here checks its sign or length.
				serialNumber = new DerInteger(this.SerialNumber.Value.ToBCBigInteger());
			} else {
				// A fresh GUID gives 16 random bytes, read as a positive big-endian integer (sign
				// 1), so the serial is non-negative and at most 128 bits. The GUID's fixed version
				// bits make it less than fully random.
				serialNumber = new DerInteger(new BC.Math.BigInteger(1, Guid.NewGuid().ToByteArray()));
			}
			certGen.SetSerialNumber(serialNumber);

			// subject
            certGen.SetSubject(this.SubjectName.Asn1Object);

			X509CertificateStructure issuerCertificate = null;

			// issuer
            if (checkIsSelfSigned()) {
				certGen.SetIssuer(this.SubjectName.Asn1Object);
            } else {
				// IssuerCertificate is checked for null in checkParameters only when the
				// certificate is not self-signed, which is the only case that reaches here.
				issuerCertificate = X509CertificateStructure.GetInstance(this.IssuerCertificate.EncodedValue);
                // The issuer name is copied from the issuer certificate's subject, so the issuer
                // and subject fields of the chain match byte for byte.
                certGen.SetIssuer(issuerCertificate.Subject);
            }

            // validity
            certGen.SetEndDate(new Time(this.ValidityEnd.Value.UtcDateTime));

            // start date
            certGen.SetStartDate(new Time(this.ValidityStart.Value.UtcDateTime));

            // signature method
            certGen.SetSignature(this.SignatureAlgorithm.GetAsn1());

            // public key
            certGen.SetSubjectPublicKeyInfo(subjectPublicKeyInfo);

			// extensions

			var extGen = new Org.BouncyCastle.Asn1.X509.X509ExtensionsGenerator();

			// basic constraints
			var bscEndEntity = new BasicConstraints(false);
            // BasicConstraints(true) sets cA true with no path length limit.
            var bscRootCA = new BasicConstraints(true);
			// BasicConstraints(0) sets cA true with pathLenConstraint 0, so this CA may issue only
			// end-entity certificates.
			var bscNotFinalCA = new BasicConstraints(0);
            // A level outside these three cases cannot reach here, because checkParameters rejects
            // it first.
            switch (this.CertificateLevel) {
                case CertificateChainLevels.EndEntity:
					// Only end-entity certificates take their criticality from a setting; both CA
					// branches always mark basicConstraints critical.
					extGen.AddExtension(Org.BouncyCastle.Asn1.X509.X509Extensions.BasicConstraints, this.EndEntityBasicConstraintsCritical, bscEndEntity);
					break;
				case CertificateChainLevels.RootCA:
                    if (this.IsFinalCA) {
						extGen.AddExtension(Org.BouncyCastle.Asn1.X509.X509Extensions.BasicConstraints, true, bscNotFinalCA);
                    } else {
						extGen.AddExtension(Org.BouncyCastle.Asn1.X509.X509Extensions.BasicConstraints, true, bscRootCA);
                    }
					break;
				case CertificateChainLevels.Subordinate:
                    if (this.IsFinalCA) {
						extGen.AddExtension(Org.BouncyCastle.Asn1.X509.X509Extensions.BasicConstraints, true, bscNotFinalCA);
                    } else {
						extGen.AddExtension(Org.BouncyCastle.Asn1.X509.X509Extensions.BasicConstraints, true, bscRootCA);
                    }
					break;
			}

			// subject key identifier
            if (this.IncludeSubjectKeyId) {
                extGen.AddExtension(Org.BouncyCastle.Asn1.X509.X509Extensions.SubjectKeyIdentifier, false, new SubjectKeyIdentifier(subjectPublicKeyInfo));
            }

			// authority key identifier
            if (this.IncludeAuthorityKeyId) {
                // issuerCertificate is assigned only in the non-self-signed branch above, so this
                // branch choice must match checkIsSelfSigned. For a self-signed certificate the
                // identifier comes from its own key.
                var keyId = checkIsSelfSigned() ? subjectPublicKeyInfo : issuerCertificate.SubjectPublicKeyInfo;
                extGen.AddExtension(Org.BouncyCastle.Asn1.X509.X509Extensions.AuthorityKeyIdentifier, false, new AuthorityKeyIdentifier(keyId));
            }

			// key usage
			if (this.KeyUsage != null) {
                // Key usage is always marked critical, and the flag value is passed to
                // X509KeyUsage as its bit mask.
                extGen.AddExtension(Org.BouncyCastle.Asn1.X509.X509Extensions.KeyUsage, true, new BC.X509.X509KeyUsage((int)this.KeyUsage.Value));
            }

			// SAN
			if (this.SanFields != null) {
                extGen.AddExtension(Org.BouncyCastle.Asn1.X509.X509Extensions.SubjectAlternativeName, false, Asn1Sequence.GetInstance(this.SanFields.Encode()));
            }

			// certificate policies
            if (this.CertificatePolicies.ListAny()) {
                extGen.AddExtension(Org.BouncyCastle.Asn1.X509.X509Extensions.CertificatePolicies, false, Melsano.Pki.ExtensionsEncoder.EncodeCertificatePolicies(this.CertificatePolicies));
            }

			// CRL distribution points
            if (this.CrlDistributionPoints.ListAny()) {
                extGen.AddExtension(Org.BouncyCastle.Asn1.X509.X509Extensions.CrlDistributionPoints, false, Melsano.Pki.ExtensionsEncoder.EncodeCrlDistributionPoints(this.CrlDistributionPoints));
            }

			// extended key usage
			if (this.ExtendedKeyUsage != null) {
                extGen.AddExtension(Org.BouncyCastle.Asn1.X509.X509Extensions.ExtendedKeyUsage, this.ExtendedKeyUsageCritical, ExtensionsEncoder.EncodeExtendedKeyUsage(this.ExtendedKeyUsage.Value));
            }

			// authority info access
            if (this.AuthorityInformationAccess.ListAny()) {
                extGen.AddExtension(Org.BouncyCastle.Asn1.X509.X509Extensions.AuthorityInfoAccess, false, Melsano.Pki.ExtensionsEncoder.EncodeAuthorityInfoAccess(this.AuthorityInformationAccess));
            }

			// QC statements
            if (this.QualifiedCertificateStatements.ListAny()) {
                extGen.AddExtension(Org.BouncyCastle.Asn1.X509.X509Extensions.QCStatements, this.QualifiedCertificateStatementsCritical, ExtensionsEncoder.EncodeQCStatements(this.QualifiedCertificateStatements));
            }

            // custom extensions
            foreach (var customExtension in this.CustomExtensions) {
                // Custom extensions are added after the built-in ones. An OID that repeats one
                // already added is handed to the generator unchanged.
                extGen.AddExtension(new DerObjectIdentifier(customExtension.Id), customExtension.IsCritical, customExtension.ValueEncoded);
            }

            // If no extension was added, this still passes an empty extension set to the TBS
            // generator.
            certGen.SetExtensions(extGen.Generate());

            // generate TBSCertificate
            this.TbsCert = certGen.GenerateTbsCertificate();
        }

        /// <summary>
        /// A root CA is always treated as self-signed, whatever IsSelfSigned says.
        /// </summary>
        private bool checkIsSelfSigned() => this.CertificateLevel == CertificateChainLevels.RootCA || this.IsSelfSigned;

        // check if required parameters are defined
        private void checkParameters() {
            if (String.IsNullOrEmpty(this.Csr)) {
                throw new ArgumentNullException(t.A(1625922280));
            }

            // This rejects any enum value outside the three supported levels, including values
            // cast from an undefined integer.
            if (this.CertificateLevel != CertificateChainLevels.EndEntity && this.CertificateLevel != CertificateChainLevels.RootCA && this.CertificateLevel != CertificateChainLevels.Subordinate) {
                throw new InvalidParameterException(string.Format(t.A(1625922294),
					t.A(1625922265)));
            }

            // An issuer certificate is required only when the certificate is not self-signed by
            // level or by flag.
            if (this.IssuerCertificate == null && !this.checkIsSelfSigned()) {
                throw new ArgumentNullException(t.A(1625922096));
            }

            if (this.ValidityStart == null) {
                throw new ArgumentNullException(t.A(1625922109));
            }

            if (this.ValidityEnd == null) {
                throw new ArgumentNullException(t.A(1625922065));
            }

            if (this.SubjectName == null) {
                throw new ArgumentNullException(t.A(1625922151));
            }

            if (this.SignatureAlgorithm == null) {
                throw new ArgumentNullException(t.A(1625922165));
            }

            // Every user notice text must be at most 200 characters.
            if (this.CertificatePolicies.Any(c => c.UserNotices != null && c.UserNotices.Any(u => u.Length > 200))) {
                throw new ArgumentException(t.A(1625922130));
            }

            // A critical extendedKeyUsage that includes the Any flag is rejected.
            if (this.ExtendedKeyUsage != null && this.ExtendedKeyUsageCritical) {
                if (this.ExtendedKeyUsage.Value.HasFlag(Melsano.Pki.ExtendedKeyUsage.Any)) {
                    throw new ArgumentException(t.A(1625922451));
                }
            }
        }
    }
}
