using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Ocsp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace Melsano.Pki {

	public abstract partial class Certificate {

		byte[] encodedValue;
		DateTimeOffset validityStart;
		DateTimeOffset validityEnd;
		byte[] signatureValue;
		BigInteger serialNumber;
		X509Extensions extensions;
		LazyLoadedValue<AuthorityInformationAccess> authorityInformationAccess = new LazyLoadedValue<AuthorityInformationAccess>();

		// Certificate object of the issuer, lazily loaded by TryFillIssuer() and Issuer property
		protected internal PKCertificate issuer = null;
		private bool issuerFilled;

		byte[] tbsCertificateEncoded = null;
		byte[] thumbprintSHA1 = null;
		byte[] thumbprintSHA256 = null;
		LazyLoadedValue<SignatureAlgorithm> signatureAlgorithm = new LazyLoadedValue<SignatureAlgorithm>();
		LazyLoadedValue<byte[]> issuerKeyIdentifier = new LazyLoadedValue<byte[]>();
		LazyLoadedValue<List<CrlDistributionPoint>> crlDistributionPoints = new LazyLoadedValue<List<CrlDistributionPoint>>();

		public byte[] EncodedValue {
			get { return encodedValue; }
			protected set { encodedValue = value; }
		}

		public DateTimeOffset ValidityStart {
			get { return validityStart; }
			protected set { validityStart = value; }
		}

		public DateTimeOffset ValidityEnd {
			get { return validityEnd; }
			protected set { validityEnd = value; }
		}

		public byte[] SignatureValue {
			get { return signatureValue; }
			protected set { signatureValue = value; }
		}

		public BigInteger SerialNumber {
			get { return serialNumber; }
			protected set { serialNumber = value; }
		}

		public X509Extensions Extensions {
			get { return extensions; }
			protected set { extensions = value; }
		}

		/// <summary>
		/// Issuer certificate (may be <code>null</code> for self-signed certificates)
		/// </summary>
		public PKCertificate Issuer {
			// Self-signed certificates have no issuer. For others, a missing issuer throws rather
			// than returning null.
			get {
				if(this.IsSelfSigned) {
					return null;
				}
				if(issuer != null) {
					return issuer;
				}

				// Only one automatic lookup is made, with no store. Later calls that find no
				// issuer throw without searching again.
				if(!issuerFilled) {
					this.TryFillIssuer(null);
				}
				if(issuer == null) {
					throw new CertificateIssuerNotFoundException(this);
				}

				return issuer;
			}
		}

		/// <summary>
		/// Both IssuerFound and IssuerNotFound are false for self-signed certificates, so neither
		/// one is simply the negation of the other.
		/// </summary>
		public bool IssuerFound {
			get {
				if(this.IsSelfSigned)
					return false;
				return issuer != null;
			}
		}

		public bool IssuerNotFound {
			get {
				if(this.IsSelfSigned)
					return false;
				return issuer == null;
			}
		}

		/// <summary>
		/// This recurses through Issuer, so it throws CertificateIssuerNotFoundException when any
		/// link is missing.
		/// </summary>
		public PKCertificate TrustAnchor {
			get {
				if(this.IsSelfSigned) {
					return (PKCertificate)this;
				} else {
					return this.Issuer.TrustAnchor;
				}
			}
		}

		/// <summary>
		/// The encoding is computed once and cached. Signature checks reuse it.
		/// </summary>
		protected internal byte[] TbsCertificateEncoded {
			get {
				if(tbsCertificateEncoded == null) {
					tbsCertificateEncoded = GetTbsCertificateEncoded();
				}
				return tbsCertificateEncoded;
			}
		}

		public byte[] ThumbprintSHA1 {
			get {
				if(thumbprintSHA1 == null) {
					thumbprintSHA1 = DigestAlgorithm.SHA1.ComputeHash(this.EncodedValue);
				}
				return thumbprintSHA1;
			}
		}

		public byte[] ThumbprintSHA256 {
			get {
				if(thumbprintSHA256 == null) {
					thumbprintSHA256 = DigestAlgorithm.SHA256.ComputeHash(this.EncodedValue);
				}
				return thumbprintSHA256;
			}
		}

		public AuthorityInformationAccess AuthorityInformationAccess {
			get {
				if(!authorityInformationAccess.IsLoaded) {
					authorityInformationAccess.Value = this.Extensions == null ? null : this.Extensions.GetAuthorityInformationAccess();
				}
				return authorityInformationAccess.Value;
			}
		}

		public SignatureAlgorithm SignatureAlgorithm {
			get {
				if(!signatureAlgorithm.IsLoaded) {
					signatureAlgorithm.Value = GetSignatureAlgorithm();
				}
				return signatureAlgorithm.Value;
			}
		}

		/// <summary>
		/// The key identifier of the authority key identifier extension, or null.
		/// </summary>
		public byte[] IssuerKeyIdentifier {
			get {
				if(!issuerKeyIdentifier.IsLoaded) {
					issuerKeyIdentifier.Value = this.Extensions == null ? null : this.Extensions.GetAuthorityKeyIdentifier();
				}
				return issuerKeyIdentifier.Value;
			}
		}

		public List<CrlDistributionPoint> CrlDistributionPoints {
			get {
				if(!crlDistributionPoints.IsLoaded) {
					crlDistributionPoints.Value = this.Extensions == null ? new List<CrlDistributionPoint>() : this.Extensions.GetCrlDistributionPoints();
				}
				return crlDistributionPoints.Value;
			}
		}

		/// <summary>
		/// Get a string designating the display name of the certificate subject
		/// </summary>
		public abstract string SubjectDisplayName {
			get;
		}

		/// <summary>
		/// Get a string designating the display name of the certificate issuer
		/// </summary>
		public abstract string IssuerDisplayName {
			get;
		}

		protected internal abstract Name IssuerDN {
			get;
		}

		public Uri CAIssuersUri {
			get { return this.AuthorityInformationAccess == null ? null : this.AuthorityInformationAccess.CAIssuersUri; }
		}

		public Uri OcspUri {
			get { return this.AuthorityInformationAccess == null ? null : this.AuthorityInformationAccess.OcspUri; }
		}

		protected Certificate() {
		}

		/// <summary>
		/// Test whether the certificate is self-signed
		/// </summary>
		public abstract bool IsSelfSigned {
			get;
		}

		public ValidationResults Validate(ITrustArbitrator trustArbitrator) {
			return this.Validate(new CertificateValidationOptions(trustArbitrator));
		}

		public ValidationResults Validate(CertificateValidationOptions validationOptions) {
			ValidationResults results = new ValidationResults();

			var certStore = linkCertStores(validationOptions);

			// Try to locate the issuer certificate
			if(this.IssuerNotFound) {
				if(validationOptions.ValidateIssuer || validationOptions.ValidateIssuerSignature) {
					// The linked store combines the options' store, the context store and the
					// trust arbitrator's store, in that order.
					TryFillIssuer(certStore);
				}
			}

			results.AddValidatedCertificate(this);
			results.DateReference = validationOptions?.DateReference;

			// Validate the issuer certificate
			results.MergeWith(ValidateIssuer(validationOptions));

			if(!this.IssuerNotFound) {
				// Validate the signature on this certificate
				results.MergeWith(ValidateCertificateSignature(validationOptions));
			}

			// Validate the validity. This can detect:
			//   - expired certificates
			//   - certificates not yet valid
			results.MergeWith(this.ValidateValidity(validationOptions));

			// Revocation is checked only when every earlier check passed. Without this guard, an
			// expired, badly signed or untrusted certificate would still cause CRL downloads and
			// OCSP requests.
			if(results.IsValid) {
				// Validate the revocation status. This can detect:
				//   - revoked certificates
				results.MergeWith(ValidateRevocationStatus(validationOptions));
			}

			return results;
		}

		private Stores.ICertificateStore linkCertStores(CertificateValidationOptions validationOptions) {
			var certStore = new Stores.LinkedCertificateStore();

			if(validationOptions != null) {
				if(validationOptions.CertificateStore != null)
					certStore.Add(validationOptions.CertificateStore);

				if(validationOptions.ValidationContext != null && validationOptions.ValidationContext.CertificateStore != null)
					certStore.Add(validationOptions.ValidationContext.CertificateStore);

				if(validationOptions.TrustArbitrator != null)
					certStore.Add(validationOptions.TrustArbitrator.GetCertificateStore());
			}

			return certStore;
		}

		private ValidationResults validatePathLenConstraint() {
			var results = new ValidationResults();

			Certificate pathCert = this;
			int i = 0;
			while(pathCert != null) {
				if(pathCert is PKCertificate && ((PKCertificate)pathCert).IsCA) {
					PKCertificate pathPKCert = pathCert as PKCertificate;

					// i counts the CA certificates met below pathPKCert, including this one if it
					// is a CA. For a leaf with an intermediate CA and a root whose limit is 0, the
					// root is reached with i = 1, and 1 > 0 reports an error.
					if(pathPKCert.PathLenConstraint != null && (i > pathPKCert.PathLenConstraint)) {
						results.AddError(new ValidationItem(
							ValidationItemTypes.InvalidCertificationPathLen,
							Language.GetString(CertificateMessageKeys.InvalidCertificationPathLen, pathPKCert.SubjectDisplayName, pathPKCert.PathLenConstraint)
						));
					}

					i++;
				}

				// For a self-signed certificate Issuer returns null, which ends the walk.
				pathCert = pathCert.Issuer;
			}

			return results;
		}

		internal ValidationResults ValidateIssuer(CertificateValidationOptions validationOptions) {
			var results = new ValidationResults();

			var issuerValidationOptions = new CertificateValidationOptions(validationOptions);
			// With a validation context, the issuer is validated at the context's date. With no
			// context, it is validated at this call's DateReference.
			issuerValidationOptions.DateReference = validationOptions.ValidationContext == null ? validationOptions.DateReference : new DateTimeOffset?(validationOptions.ValidationContext.DateReference);

			if(this.IsSelfSigned) {
				// If the certificate for which the issuer is needed is self-signed, then validate it
				// as a root certificate

				results.MergeWith(((PKCertificate)this).ValidateRootTrust(issuerValidationOptions));

			} else if(validationOptions.ValidateIssuer) {
				if(this.IssuerFound) {
					ValidationResults issuerResults = this.Issuer.Validate(issuerValidationOptions);
					if(issuerResults.IsValid) {
						results.AddPassedCheck(new ValidationItem(ValidationItemTypes.CertificateIssuerValid, issuerResults));
					} else {
						results.AddFailure(new ValidationItem(ValidationItemTypes.CertificateIssuerInvalid, issuerResults), validationOptions.ValidationLevels);
					}

					// Verify the issuer's certification constraints
					if(this.Issuer.Version >= 3) {
						if(this is PKCertificate) {
							if(!this.Issuer.IsCA) {
								results.AddFailure(new ValidationItem(ValidationItemTypes.UnauthorizedIssuer, Language.GetString(CertificateMessageKeys.UnauthorizedIssuer, this.IssuerDisplayName)), validationOptions.ValidationLevels);
							}
						} else if(this is AttributeCertificate) {
							// Attribute certificates must come from a non-CA issuer, which is the
							// reverse of the rule for public key certificates.
							if(this.Issuer.IsCA) {
								results.AddFailure(new ValidationItem(ValidationItemTypes.UnauthorizedACIssuer, Language.GetString(CertificateMessageKeys.UnauthorizedACIssuer, this.IssuerDisplayName)), validationOptions.ValidationLevels);
							}
						} else {
							// Only the two certificate kinds above are handled. Any other subclass
							// throws here instead of passing without a constraint check.
							throw new NotSupportedException();
						}
					} else {
						if(!this.Issuer.IsSelfSigned)
							results.AddFailure(new ValidationItem(ValidationItemTypes.UnauthorizedIssuer, Language.GetString(CertificateMessageKeys.UnauthorizedIssuer, this.IssuerDisplayName)), validationOptions.ValidationLevels);
					}

					if(issuerResults.IsValid) {
						// The path length walk follows Issuer up to the root, so it runs only
						// after the issuer chain validated.
						results.MergeWith(this.validatePathLenConstraint());
					}
				} else {
					// Issuer not found!
					results.AddFailure(new ValidationItem(
						ValidationItemTypes.CertificateIssuerNotFound,
						Language.GetString(CertificateMessageKeys.IssuerNotFound, this.SubjectDisplayName, this.IssuerDisplayName)
					), validationOptions.ValidationLevels);
				}
			}

			return results;
		}

		internal ValidationResults ValidateCertificateSignature(CertificateValidationOptions validationOptions) {
			var results = new ValidationResults();

			if(validationOptions.ValidateIssuerSignature) {
				if(this.IssuerNotFound) {
					// This should never happen, because ValidateIssuer() should already have found any issue regarding the issuer and,
					// depending on the validation parameters, returned an error. However, to drive warning and ignoring choices
					// to ValidateIssuer() as well (e.g., ignoring IssuerCertificateNotFound error in the
					// ValidationResults.ValidateChain method), we need to check it here again.
					results.AddFailure(new ValidationItem(ValidationItemTypes.InvalidCertificateSignature, Language.GetString(CertificateMessageKeys.InvalidSignatureIssuer, SubjectDisplayName)), validationOptions.ValidationLevels);
				} else {
					// Validate the signature using the issuer certificate's public key
					PublicKey signerKey = this.IsSelfSigned ? ((PKCertificate)this).SubjectPublicKey : this.Issuer.SubjectPublicKey;
					if(this.SignatureAlgorithm.VerifyData(signerKey, this.TbsCertificateEncoded, this.SignatureValue)) {
						results.AddPassedCheck(Language.GetString(CertificateMessageKeys.ValidSignature, SubjectDisplayName));
					} else {
						results.AddFailure(new ValidationItem(ValidationItemTypes.InvalidCertificateSignature, Language.GetString(CertificateMessageKeys.InvalidSignature, this.SubjectDisplayName)), validationOptions.ValidationLevels);
					}
				}
			}

			return results;
		}

		internal ValidationResults ValidateValidity(CertificateValidationOptions validationOptions) {
			var results = new ValidationResults();
			if(validationOptions.ValidateValidity) {
				if(validationOptions.DateReference == null) {
					// Check validity period against current time
					if(PkiTimeProvider.Now < this.ValidityStart) {
						results.AddFailure(new ValidationItem(
							ValidationItemTypes.CertificateNotYetValid,
							Language.GetString(CertificateMessageKeys.IsNotYetValid, SubjectDisplayName)
						),
						validationOptions.ValidationLevels);
					} else if(PkiTimeProvider.Now > this.ValidityEnd) {
						results.AddFailure(new ValidationItem(
							ValidationItemTypes.CertificateExpired,
							Language.GetString(CertificateMessageKeys.IsExpired, SubjectDisplayName)
						),
						validationOptions.ValidationLevels);
					} else {
						results.AddPassedCheck(Language.GetString(CertificateMessageKeys.IsInsideValidity, SubjectDisplayName));
					}
				} else {
					// Check validity period against reference date
					if(validationOptions.DateReference < this.ValidityStart) {
						results.AddFailure(new ValidationItem(
							ValidationItemTypes.CertificateNotYetValid,
							Language.GetString(CertificateMessageKeys.IsNotYetValidWithReferenceDate, SubjectDisplayName, validationOptions.DateReference.ToString())
						),
						validationOptions.ValidationLevels);
					} else if(validationOptions.DateReference > this.ValidityEnd) {
						results.AddFailure(new ValidationItem(
							ValidationItemTypes.CertificateExpired,
							Language.GetString(CertificateMessageKeys.IsExpiredWithReferenceDate, SubjectDisplayName, validationOptions.DateReference.ToString())
						),
						validationOptions.ValidationLevels);
					} else {
						results.AddPassedCheck(Language.GetString(CertificateMessageKeys.WasInsideValidity, SubjectDisplayName, validationOptions.DateReference));
					}
				}
			}
			return results;
		}

		internal ValidationResults ValidateRevocationStatus(CertificateValidationOptions validationOptions) {
			var results = new ValidationResults();

			if(validationOptions.ValidateRevocationStatus && !this.IsSelfSigned) {

				// Verify that the certificate is not out of validity, since the only status information we can have are
				// CRLs and OCSP responses, and we cannot verify a revocation on an already expired certificate
				if(validationOptions.DateReference < this.ValidityStart) {
					results.AddFailure(
						new ValidationItem(
							ValidationItemTypes.CertificateRevocationStatusUnknown,
							Language.GetString(CertificateMessageKeys.RevocationNotYetValid, SubjectDisplayName, validationOptions.DateReference)
						),
						validationOptions.ValidationLevels
					);
					return results;
				} else if(validationOptions.DateReference > this.ValidityEnd) {
					results.AddFailure(
						new ValidationItem(
							ValidationItemTypes.CertificateRevocationStatusUnknown,
							Language.GetString(CertificateMessageKeys.RevocationExpired, SubjectDisplayName, validationOptions.DateReference)
						),
						validationOptions.ValidationLevels
					);
					return results;
				}

				// If this Certificate is an attribute certificate, it may have an OCSP-NoCheck
				if(this is AttributeCertificate && this.Extensions.Contains(Oids.X509ExtensionNoRevocationAvailable)) {
					// Skip check
					return results;
				}

				// CA certificates, and configurations that ignore the grace-period warning, take a
				// single pass that accepts revocation data which is merely not expired at the
				// grace-period end.
				if(validationOptions.GetFailureLevel(ValidationItemTypes.RevocationDataIssuedBeforeGracePeriod) == ValidationFailureLevels.Ignore || (this is PKCertificate && ((PKCertificate)this).IsCA)) {
					results.MergeWith(this.validateRevocationStatus(validationOptions, false));
					return results;
				}

				// If the RevocationDataIssuedBeforeGracePeriod check is not configured to be ignored, first try to validate the certificate with
				// revocation data issued after the grace period. If this yields a known revocation status, its results are used.
				// Otherwise, revocation data issued before the grace period is tried.

				ValidationResults revDataAfterGracePeriod = validateRevocationStatus(validationOptions, true);
				// The strict pass wins whenever it reaches a definite status, and that includes a
				// revocation.
				if(!revDataAfterGracePeriod.ContainsFailure(ValidationItemTypes.CertificateRevocationStatusUnknown, false)) {
					results.MergeWith(revDataAfterGracePeriod);
					return results;
				} else {
					// Didn't find revocation data issued after the grace period, now try before
					ValidationResults revDataBeforeGracePeriod = validateRevocationStatus(validationOptions, false);

					// The relaxed pass is used only if it yields a known status, and it always
					// adds a grace-period failure at the configured level.
					if(!revDataBeforeGracePeriod.ContainsFailure(ValidationItemTypes.CertificateRevocationStatusUnknown, false)) {
						// The params allow validation with data issued before the grace period and such certificate has passed this check
						results.MergeWith(revDataBeforeGracePeriod);

						// but also adds the grace period warning
						results.AddFailure(new ValidationItem(
							ValidationItemTypes.RevocationDataIssuedBeforeGracePeriod,
							Language.GetString(CertificateMessageKeys.RevocationWarning, SubjectDisplayName)
						), validationOptions.ValidationLevels);

					} else {
						// No revocation status could be determined either way
						results.MergeWith(revDataAfterGracePeriod);
					}
				}
			}

			return results;
		}

		private ValidationResults validateRevocationStatusByOcsp(CertificateValidationOptions validationOptions, bool ensureRevocationDataAfterGracePeriod) {
			var results = new ValidationResults();

			// Set the minimum updateTime for the OCSP response
			DateTimeOffset minUpdateTime = (validationOptions.DateReference ?? PkiTimeProvider.Now) + validationOptions.GracePeriodCatalog.GetGracePeriod(this);

			Ocsp ocsp = null;
			if(validationOptions.ValidationContext != null) {
				// A validation context without an OCSP store means status unknown. No network
				// request is made in that case.
				if(validationOptions.ValidationContext.OcspStore == null) {
					results.AddFailure(new ValidationItem(ValidationItemTypes.CertificateRevocationStatusUnknown), validationOptions.ValidationLevels);
					return results;
				}
				// With a context, OCSP responses come only from its store, never from the
				// responder URI.
				ocsp = validationOptions.ValidationContext.OcspStore.Get(this, minUpdateTime);
			} else {
				if(this.OcspUri == null) {
					results.AddFailure(
						new ValidationItem(
							ValidationItemTypes.CertificateRevocationStatusUnknown,
							Language.GetString(CertificateMessageKeys.OcspNotSupported)
						),
						validationOptions.ValidationLevels
					);
					return results;
				}
				var ocspRequester = new OcspRequester(this.OcspUri);

				OcspResponse ocspResponse = null;
				try {
					// Network and parse errors become status unknown instead of propagating.
					ocspResponse = ocspRequester.Request(this);
				} catch(Exception ex) {
					results.AddFailure(new ValidationItem(ValidationItemTypes.CertificateRevocationStatusUnknown, ex.Message), validationOptions.ValidationLevels);
					return results;
				}

				if(!ocspResponse.Success) {
					results.AddFailure(new ValidationItem(ValidationItemTypes.CertificateRevocationStatusUnknown, ocspResponse.GetResponseStatusMessage()), validationOptions.ValidationLevels);
					return results;
				}

				ocsp = ocspResponse.GetOcsp();
			}

			if(ocsp == null) {
				results.AddFailure(new ValidationItem(ValidationItemTypes.CertificateRevocationStatusUnknown), validationOptions.ValidationLevels);
				return results;
			}

			// Now we have the ocsp to use, proceed
			ValidationResults ocspResults;
			try {
				ocspResults = ocsp.Validate(this, validationOptions);
				// A response that fails its own validation makes the status unknown, not the
				// certificate invalid, so the CRL path can still decide.
				if(!ocspResults.IsValid) {
					results.AddFailure(new ValidationItem(ValidationItemTypes.CertificateRevocationStatusUnknown, ocspResults), validationOptions.ValidationLevels);
					return results;
				} else {
					results.MergeWith(ocspResults);
				}
			} catch(Exception ex) {
				results.AddFailure(new ValidationItem(ValidationItemTypes.CertificateRevocationStatusUnknown, ex.Message), validationOptions.ValidationLevels);
				return results;
			}
			// The response is recorded only after it has been validated.
			results.AddUsedOcsp(this, ocsp);

			// Verify the certificate status
			var certStatus = ocsp.CertificateStatus;
			if(certStatus == null || certStatus.Status == OcspCertificateStatus.Unknown) {
				results.AddFailure(new ValidationItem(ValidationItemTypes.CertificateRevocationStatusUnknown), validationOptions.ValidationLevels);
				return results;
			}
			
			// A removeFromCRL entry is not a revocation. A revocation dated after the reference
			// date does not count either, and with no reference date any revocation counts.
			if(certStatus.Status == OcspCertificateStatus.Revoked && certStatus.RevocationReason != RevocationReasons.RemoveFromCRL && (!validationOptions.DateReference.HasValue || certStatus.RevocationDate <= validationOptions.DateReference.Value)) {
				// Certificate is revoked
				results.AddFailure(
					new ValidationItem(
						ValidationItemTypes.CertificateRevoked,
						Language.GetString(CertificateMessageKeys.Revoked, SubjectDisplayName, certStatus.RevocationDate, certStatus.RevocationReason)
					),
					validationOptions.ValidationLevels
				);
				return results;
			}

			// Certificate is not revoked!
			if(certStatus.Status == OcspCertificateStatus.Good) {
				// check ended with success
				if(validationOptions.DateReference == null) {
					results.AddPassedCheck(Language.GetString(CertificateMessageKeys.NotCurrentlyRevoked, SubjectDisplayName));
				} else {
					results.AddPassedCheck(Language.GetString(CertificateMessageKeys.NotRevokedAs, SubjectDisplayName, validationOptions.DateReference));
				}
			} else {
				results.AddFailure(new ValidationItem(ValidationItemTypes.CertificateRevocationStatusUnknown), validationOptions.ValidationLevels);
			}
			return results;

		}

		private ValidationResults validateRevocationStatusByCrl(CertificateValidationOptions validationOptions, bool ensureRevocationDataAfterGracePeriod) {

			var results = new ValidationResults();
			var crlResults = new ValidationResults();

			// This list stores all reasons encountered in CRLs that were not filtered out by IDPs
			var revocationReasons = new List<RevocationReasons>();

			// The certificate counts as not revoked only once CRLs covering every reason code in
			// this list have been processed.
			var maxReasonCode = InternalUtil.GetAllRevocationReasons();

			Melsano.Pki.Stores.ICrlStore crlStore;
			if(validationOptions.ValidationContext == null) {
				crlStore = Stores.OnlineCrlStore.Instance;
			} else {
				crlStore = validationOptions.ValidationContext.CrlStore;
			}
			var certStore = linkCertStores(validationOptions);

			bool revoked = false;
			DateTimeOffset revocationTime = DateTimeOffset.MaxValue;
			RevocationReasons reason = RevocationReasons.Unspecified;

			// Set the minimum updateTime for the CRL
			DateTimeOffset minUpdateTime = (validationOptions.DateReference ?? PkiTimeProvider.Now) + validationOptions.GracePeriodCatalog.GetGracePeriod(this);

			// The loop stops at the first revocation or once all reasons are covered, so later
			// distribution points are never fetched.
			for(int i = 0; !revoked && !maxReasonCode.TrueForAll(reasonCode => revocationReasons.Contains(reasonCode)) && i < this.CrlDistributionPoints.Count; i++) {

				CrlDistributionPoint cdp = CrlDistributionPoints[i];

				// A distribution point without a URI cannot be fetched.
				if(cdp.Uri == null) {
					// No URI! Ignore and move on
					continue;
				}

				// An indirect CRL names its own issuer. Otherwise the certificate's issuer is
				// expected.
				Name issuer = cdp.Issuer ?? this.IssuerDN;
				// Quick validation passes a zero timeout, so only CRLs the store already has are
				// used.
				TimeSpan downloadTimeout = validationOptions.QuickValidation ? TimeSpan.Zero : PkiConfig.CrlDownloadTimeout;

				Crl crl = null;
				try {
					if(ensureRevocationDataAfterGracePeriod) {
						// The strict pass asks for a CRL issued after minUpdateTime, and the
						// relaxed pass for one that expires after it.
						crl = crlStore.GetIssuedAfter(cdp.Uri, issuer, this.ValidityEnd, minUpdateTime, downloadTimeout);
					} else {
						crl = crlStore.GetExpiringAfter(cdp.Uri, issuer, this.ValidityEnd, minUpdateTime, downloadTimeout);
					}
				} catch(Exception ex) {
					// Ignore problems retrieving CRLs, unless all distribution points fail
					Logger.Warning(ex, "Unable to retrieve CRL from CDP URI {0}", cdp);
					// A failed fetch only adds a warning. The status becomes unknown only when no
					// distribution point covers all reasons.
					crlResults.AddWarning(new ValidationItem(ValidationItemTypes.InvalidCrl, Language.GetString(CrlMessageKeys.CouldNotGetCrl, cdp.Uri)));
					continue;
				}

				if(crl == null) {
					crlResults.AddWarning(new ValidationItem(ValidationItemTypes.InvalidCrl, Language.GetString(CrlMessageKeys.NoCrlBasedOnDate, minUpdateTime, cdp.Uri)));
					continue;
				}

				// A CRL issued at or after the certificate's expiry is skipped, because an expired
				// certificate may be dropped from later CRLs.
				if(crl.ThisUpdate >= this.ValidityEnd) {
					// CRL was issued after the certificate expired
					crlResults.AddWarning(new ValidationItem(ValidationItemTypes.InvalidCrl, Language.GetString(CrlMessageKeys.CrlIssuedAfterCertExpiration, cdp.Uri)));
					continue;
				}

				if(ensureRevocationDataAfterGracePeriod) {
					// Check if CRL has been issued after the end of grace period
					if(crl.ThisUpdate <= minUpdateTime) {
						crlResults.AddWarning(new ValidationItem(ValidationItemTypes.InvalidCrl, Language.GetString(CrlMessageKeys.CrlIssuedBeforeGracePeriodEnd, cdp.Uri)));
						continue;
					}
				} else {
					// Check if CRL is not expired
					if(crl.NextUpdate <= minUpdateTime) {
						crlResults.AddWarning(new ValidationItem(ValidationItemTypes.InvalidCrl, Language.GetString(CrlMessageKeys.CrlExpiresBeforeGracePeriodEnd, cdp.Uri)));
						continue;
					}
				}

				// 5280 states that an indirect CRL shall contain a Issuer DP with a Issuer (and an empty FullName),
				// and that only said Issuer can issue it,
				// however, the issuer name may not match if the crl.Issuer's name has undergone an CA Directory Name Change (CADNC)
				if(cdp.Issuer != null) {
					// Indirect CRL
					if(!cdp.Issuer.IsEquivalent(crl.IssuerName) || !crl.IsIndirectCrl) {
						// the crl and the cdp have non-matching issuers
						crlResults.AddWarning(
							new ValidationItem(
								ValidationItemTypes.InvalidCrl,
								Language.GetString(CrlMessageKeys.IssuerNameMismatch, string.Format("declared by Issuer Distribution Point extension in URI {0}", cdp.Uri))
							)
						);
						continue;
					}

				} else {
					// Direct CRL
					if(!crl.IssuerName.IsEquivalent(this.IssuerDN)) {
						crlResults.AddWarning(new ValidationItem(ValidationItemTypes.InvalidCrl, Language.GetString(CrlMessageKeys.IssuerNameMismatch, cdp.Uri)));
						continue;
					}
				}

				// Check distributionPoint extension
				if(crl.DistributionPointFullName != null && !crl.DistributionPointFullName.Exists(crlName => cdp.FullName.Exists(cdpName => crlName.Matches(cdpName)))) {
					crlResults.AddWarning(new ValidationItem(ValidationItemTypes.InvalidCrl, Language.GetString(CrlMessageKeys.NoMatchForDistributionPointFullName, cdp.Uri)));
					continue;
				}

				// Check onlysomereasons extension
				if(crl.OnlyContainsUserCerts && this is PKCertificate && ((PKCertificate)this).IsCA) {
					crlResults.AddWarning(new ValidationItem(ValidationItemTypes.InvalidCrl, Language.GetString(CrlMessageKeys.CrlOnlyForUserCerts, cdp.Uri)));
					continue;
				}
				if(crl.OnlyContainsCACerts && (!(this is PKCertificate) || !((PKCertificate)this).IsCA)) {
					crlResults.AddWarning(new ValidationItem(ValidationItemTypes.InvalidCrl, Language.GetString(CrlMessageKeys.CrlOnlyForCas, cdp.Uri)));
					continue;
				}
				if(crl.OnlyContainsAttributeCerts && this is PKCertificate) {
					crlResults.AddWarning(new ValidationItem(ValidationItemTypes.InvalidCrl, Language.GetString(CrlMessageKeys.CrlOnlyForAttributeCerts, cdp.Uri)));
					continue;
				}

				// Calculate the reasons to be checked
				List<RevocationReasons> expectedReasons;

				// The reasons covered are the intersection of the CRL's onlySomeReasons and the
				// distribution point's reasons, or whichever of the two is present, or every
				// reason when neither is.
				if(crl.OnlyReasons != null) {
					if(cdp.Reasons != null) {
						expectedReasons = crl.OnlyReasons.Intersect(cdp.Reasons).ToList();
					} else {
						expectedReasons = crl.OnlyReasons;
					}
				} else {
					if(cdp.Reasons != null) {
						expectedReasons = cdp.Reasons;
					} else {
						expectedReasons = maxReasonCode;
					}
				}

				// Check if CRL covers any reason not yet validated
				if(!expectedReasons.Exists(reasonCode => !revocationReasons.Contains(reasonCode))) {
					crlResults.AddWarning(new ValidationItem(ValidationItemTypes.InvalidCrl, Language.GetString(CrlMessageKeys.UnknownReasonsPresent, cdp.Uri)));
					continue;
				}

				// Find the CRL issuer's certificate
				PKCertificate crlIssuer = crl.TryFindIssuer(certStore, this);
				if(crlIssuer == null) {
					crlResults.AddWarning(new ValidationItem(ValidationItemTypes.InvalidCrl, Language.GetString(CrlMessageKeys.CrlIssuerNotFound, cdp.Uri)));
					continue;
				}
				// The CRL issuer's chain must be filled before TrustAnchor, which walks Issuer and
				// throws when a link is missing.
				crlIssuer.TryFillIssuer(certStore);

				// Check trust anchors
				PKCertificate crlIssuerRoot;
				try {
					crlIssuerRoot = crlIssuer.TrustAnchor;
				} catch {
					crlResults.AddWarning(new ValidationItem(ValidationItemTypes.InvalidCrl, Language.GetString(CrlMessageKeys.CrlIssuerTrustAnchorNotFound, cdp.Uri)));
					continue;
				}
				// The CRL must chain to the same root as this certificate.
				if(!crlIssuerRoot.Equals(this.TrustAnchor)) {
					crlResults.AddWarning(new ValidationItem(ValidationItemTypes.InvalidCrl, Language.GetString(CrlMessageKeys.TrustAnchorsMismatch, cdp.Uri)));
					continue;
				}

				// Verify revocation chain, only if the CRL issuer is different from the cert issuer
				if(!crlIssuer.Equals(this.issuer)) {
					// Detect CRL issuers pointing to themselves or infinite loops, which should never happen
					if(crlIssuer.Equals(this)) {
						crlResults.AddWarning(new ValidationItem(ValidationItemTypes.InvalidCrl, Language.GetString(CrlMessageKeys.CrlIssuerIsTheValidatingCertificate, cdp.Uri)));
						continue;
					}
					if(crlIssuer.GetCertificateChain().Exists(cert => cert.Equals(this))) {
						crlResults.AddWarning(new ValidationItem(ValidationItemTypes.InvalidCrl, Language.GetString(CrlMessageKeys.CertificateUnderValidationPresentInCrlIssuersChain, cdp.Uri)));
						continue;
					}

					// The CRL issuer is fully validated with the same options, including its own
					// revocation status, and its results are merged into the CRL diagnostics.
					ValidationResults cdpResults = crlIssuer.Validate(validationOptions);
					crlResults.MergeWith(cdpResults);

					if(!cdpResults.IsValid) {
						continue;
					}
				}

				// Verify if CRL issuer is authorized to sign a CRL
				if(crlIssuer.KeyUsage != null && !((crlIssuer.KeyUsage.Value & KeyUsage.CrlSign) == KeyUsage.CrlSign)) {
					crlResults.AddWarning(new ValidationItem(ValidationItemTypes.InvalidCrl, Language.GetString(CrlMessageKeys.UnauthorizedIssuer, cdp.Uri)));
					continue;
				}

				// Verify if the CRL was really signed by this certificate
				var csp = crlIssuer.GetSignatureCsp(crl.SignatureAlgorithm);
				if(!csp.VerifyData(crl.TbsCertListEncoded, crl.SignatureValue)) {
					crlResults.AddWarning(new ValidationItem(ValidationItemTypes.InvalidCrl, Language.GetString(CrlMessageKeys.InvalidCrlSignature, cdp.Uri)));
					continue;
				}

				// Check if the certificate is revoked
				results.AddUsedCrl(this, crl);

				// As with OCSP, removeFromCRL entries and revocations after the reference date do
				// not count.
				if(crl.ContainsCertificate(this, out revocationTime, out reason) && reason != RevocationReasons.RemoveFromCRL && !(validationOptions.DateReference.HasValue && revocationTime > validationOptions.DateReference.Value)) {
					revoked = true;
				}

				// Add reasons to the validated reasons list
				revocationReasons = revocationReasons.Union(expectedReasons).ToList();

				crlResults.AddPassedCheck(Language.GetString(CrlMessageKeys.Passed, cdp.Uri, crl.CrlNumber.HasValue ? crl.CrlNumber.Value.ToString() : "-", string.Join(", ", revocationReasons)));

				// If the CRL has returned a revocation, stop validating
			}

			// A revocation takes precedence over incomplete reason coverage.
			if(revoked) {
				results.AddFailure(
					new ValidationItem(
						ValidationItemTypes.CertificateRevoked,
						crlResults,
						Language.GetString(CertificateMessageKeys.Revoked, SubjectDisplayName, revocationTime, reason)
					),
					validationOptions.ValidationLevels
				);
				return results;
			}

			// Validate reasons lists for all missing reason codes
			if(maxReasonCode.TrueForAll(reasonCode => revocationReasons.Contains(reasonCode))) {
				if(!validationOptions.DateReference.HasValue) {
					results.AddPassedCheck(Language.GetString(CertificateMessageKeys.NotCurrentlyRevoked, SubjectDisplayName));
				} else {
					results.AddPassedCheck(Language.GetString(CertificateMessageKeys.NotRevokedAs, SubjectDisplayName, validationOptions.DateReference));
				}
				return results;
			} else {
				// If there are uncovered reasons, add this error to the list
				var missingReasons = maxReasonCode.FindAll(reasonCode => !revocationReasons.Contains(reasonCode));
				// The failure lists the uncovered reason codes and carries the per-CRL warnings as
				// details.
				results.AddFailure(
					new ValidationItem(
						ValidationItemTypes.CertificateRevocationStatusUnknown,
						crlResults,
						Language.GetString(CertificateMessageKeys.RevocationUnknown, SubjectDisplayName, string.Join(", ", missingReasons))
					),
					validationOptions.ValidationLevels
				);
				return results;
			}
		}

		private ValidationResults validateRevocationStatus(CertificateValidationOptions validationOptions, bool ensureRevocationDataAfterGracePeriod) {
			ValidationResults results = new ValidationResults();
			ValidationResults resultsOcsp;
			ValidationResults resultsCrl;

			// Either the options or the global configuration can make OCSP the first source. The
			// first source is final when it is free of errors and warnings, or when it reports a
			// revocation.
			if(validationOptions.PrioritizeOcsp || PkiConfig.PrioritizeOcsp) {

				resultsOcsp = validateRevocationStatusByOcsp(validationOptions, ensureRevocationDataAfterGracePeriod);
				if(!resultsOcsp.HasErrors && !resultsOcsp.HasWarnings) {
					return resultsOcsp;
				} else if(resultsOcsp.ContainsFailure(ValidationItemTypes.CertificateRevoked)) {
					return resultsOcsp;
				}

				resultsCrl = validateRevocationStatusByCrl(validationOptions, ensureRevocationDataAfterGracePeriod);
				if(!resultsCrl.HasErrors && !resultsCrl.HasWarnings) {
					return resultsCrl;
				} else if(resultsCrl.ContainsFailure(ValidationItemTypes.CertificateRevoked)) {
					return resultsCrl;
				}

			} else {

				resultsCrl = validateRevocationStatusByCrl(validationOptions, ensureRevocationDataAfterGracePeriod);
				if(!resultsCrl.HasErrors && !resultsCrl.HasWarnings) {
					return resultsCrl;
				} else if(resultsCrl.ContainsFailure(ValidationItemTypes.CertificateRevoked)) {
					return resultsCrl;
				}

				resultsOcsp = validateRevocationStatusByOcsp(validationOptions, ensureRevocationDataAfterGracePeriod);
				if(!resultsOcsp.HasErrors && !resultsOcsp.HasWarnings) {
					return resultsOcsp;
				} else if(resultsOcsp.ContainsFailure(ValidationItemTypes.CertificateRevoked)) {
					return resultsOcsp;
				}

			}

			// Still here? Well, shucks...

			if(resultsCrl.ContainsFailure(ValidationItemTypes.CertificateRevocationStatusUnknown) && resultsOcsp.ContainsFailure(ValidationItemTypes.CertificateRevocationStatusUnknown)) {
				resultsCrl.MergeWith(resultsOcsp);
				results.AddFailure(new ValidationItem(ValidationItemTypes.CertificateRevocationStatusUnknown, resultsCrl, string.Empty), validationOptions.ValidationLevels);
				return results;
			} else {
				results.MergeWith(resultsCrl);
				results.MergeWith(resultsOcsp);
				return results;
			}
		}

		protected internal void TryFillIssuer(Melsano.Pki.Stores.ICertificateStore certStore) {
			// This does nothing for self-signed certificates or when the issuer is already known.
			// The lookup is attempted once, because issuerFilled is set in finally even if the
			// lookup throws.
			if(!this.IssuerNotFound) {
				return;
			}

			try {
				this.issuer = InternalUtil.LocateCertificate(certStore, this.IssuerDN, this.IssuerKeyIdentifier, this.AuthorityInformationAccess, candidateIssuerMatches);

				// Try to fetch from OCSP
				if(!IssuerFound && OcspUri != null) {
					try {
						var ocspRequester = new OcspRequester(this.OcspUri);

						OcspResponse ocspResponse = ocspRequester.Request(this);

						if(ocspResponse.Success) {
							Ocsp ocsp = ocspResponse.GetOcsp();

							// Every certificate from the response goes into the process-wide
							// cache, so later lookups can find it.
							ocsp.Certificates.ForEach(cert => Stores.LocalCertificateCache.Instance.AddCertificate(cert));

							this.issuer = InternalUtil.LocateCertificate(ocsp.CertificateStore, this.IssuerDN, this.IssuerKeyIdentifier, null, candidateIssuerMatches);
						}
					} catch {
						// Nah, don't spit out exceptions, so they aren't mixed up with these caught in upper layers
					}
				}
			} finally {
				this.issuerFilled = true;
			}
		}

		/// <summary>
		/// A candidate must match the issuer name. When both key identifiers exist they decide
		/// alone; otherwise this certificate's signature must verify under the candidate's key.
		/// </summary>
		private bool candidateIssuerMatches(PKCertificate cert) {
			if(cert == null)
				return false;

			// Compare name and key identifier, if available

			if(!this.IssuerDN.IsEquivalent(cert.SubjectName))
				return false;

			if(this.IssuerKeyIdentifier != null && cert.SubjectKeyIdentifier != null)
				return this.IssuerKeyIdentifier.ByteArraySequenceEqual(cert.SubjectKeyIdentifier);

			// If no key identifier is available, attempt to validate the signature on this certificate
			return this.SignatureAlgorithm.VerifyData(cert.SubjectPublicKey, this.TbsCertificateEncoded, this.SignatureValue);
		}

		/// <summary>
		/// The list exists only to detect cycles during one fill.
		/// </summary>
		internal void TryFillChain(Stores.ICertificateStore certStore) {
			var tempChain = new List<Certificate>();
			this.tryFillChain(certStore, tempChain);
			tempChain.Clear();
		}

		private void tryFillChain(Stores.ICertificateStore certStore, List<Certificate> chain) {
			// Certificates are compared with Equals, that is, by their encoded bytes.
			if(chain.Contains(this)) { // Never allow a cyclic certificate chain
				throw new CertificateChainException("Cyclic certificate chain detected: " + this.SubjectDisplayName);
			} else {
				chain.Add(this);
			}

			TryFillIssuer(certStore);
			if(this.IssuerFound) {
				this.Issuer.tryFillChain(certStore, chain);
			}
		}

		abstract internal Asn1Encodable GetAsn1Object();

		abstract internal SignatureAlgorithm GetSignatureAlgorithm();

		abstract protected internal byte[] GetTbsCertificateEncoded();

		/// <summary>
		/// Returns the certificate chain to which this certificate belongs. It starts from the input
		/// certificate and follows until an self-signed certificate is found. The order of certificates inside the chain
		/// is the same as the order of encountering the certificates, i.e., the first element inside the
		/// chain is the input
		/// certificate and the last element inside the chain is a self-signed certificate.If any certificate
		/// on the chain is not found, an exception will be thrown.
		/// </summary>
		/// <returns>A List of certificates, where the first element is this certificate and the last one is a
		/// self-signed certificate.</returns>
		public List<Certificate> GetCertificateChain() {
			var chain = new List<Certificate>();
			chain.Add(this);
			if(!this.IsSelfSigned) {
				chain.AddRange(this.Issuer.GetCertificateChain());
			}

			return chain;
		}

		/// <summary>
		/// Two certificates are equal when their encodings are identical. Signatures are compared
		/// first as a cheaper way to reject.
		/// </summary>
		public override bool Equals(object other) {
			if(other == null) {
				return false;
			} else if(other == this) {
				return true;
			} else if(!(other is Certificate)) {
				return false;
			} else {
				if(!this.SignatureValue.ByteArraySequenceEqual(((Certificate)other).SignatureValue)) {
					return false;
				}
				return this.EncodedValue.ByteArraySequenceEqual(((Certificate)other).EncodedValue);
			}
		}

		/// <summary>
		/// Equal encodings give equal SHA-1 thumbprints, which keeps this consistent with Equals.
		/// </summary>
		public override int GetHashCode() {
			if(this.EncodedValue == null) {
				return base.GetHashCode();
			} else {
				return InternalUtil.DeriveHashCodeFromByteArray(this.ThumbprintSHA1);
			}
		}
	}
}
