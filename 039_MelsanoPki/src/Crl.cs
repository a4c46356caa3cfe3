using System;
using System.Collections.Generic;
using System.Numerics;
using System.Text;
using BC = Org.BouncyCastle;

namespace Melsano.Pki {
	/// <summary>
	/// Represents a X.509 CRL (certificate revocation list)
	/// </summary>
	public partial class Crl {

		private LazyLoadedValue _loadedThumbprintSHA1;
		private Name _issuerName;
		private DateTimeOffset _thisUpdate;
		private DateTimeOffset _nextUpdate;
		private SignatureAlgorithm _signatureAlgorithm;
		private byte[] _signatureValue;
		private X509Extensions _extensions;
		private GeneralNames _distributionPointFullName;
		private bool _onlyContainsUserCerts;
		private bool _onlyContainsCACerts;
		private List<RevocationReasons> _onlyReasons;
		private bool _isIndirectCrl;
		private bool _onlyContainsAttributeCerts;
		private bool _gotAia;
		private AuthorityInformationAccess _aia;
		private byte[] _issuerKeyIdentifier;
		private bool _gotIssuerKeyIdentifier;
		private bool _gotCrlNumber;
		private BigInteger? _crlNumber;
		private byte[] _thumbprintSHA1;
		private byte[] _thumbprintSHA256;
		private LazyLoadedValue _loadedEntries;
		private LazyLoadedValue _loadedEncodedValue;
		private BC.Asn1.X509.CertificateList _crlObj;

		#region Constructor

		/// <summary>
		/// Decodes the eagerly needed fields up front, so a malformed CRL fails at construction
		/// rather than on later property access.
		/// </summary>
		private Crl(BC.Asn1.X509.CertificateList crlObj) {
			_crlObj = crlObj;

			var toSignCrl = _crlObj.TbsCertList;
			this.IssuerName = Name.GetInstance(toSignCrl.Issuer);
			this.ThisUpdate = toSignCrl.ThisUpdate.ToDateTimeOffset();
			// A CRL without nextUpdate is rejected here, so NextUpdate always holds a real date on
			// a constructed instance.
			if(toSignCrl.NextUpdate == null)
				throw new Exception(Resources.ErrorCRLNextUpdateNull);
			this.NextUpdate = toSignCrl.NextUpdate.ToDateTimeOffset();
			this.SignatureAlgorithm = SignatureAlgorithm.GetInstance(_crlObj.SignatureAlgorithm);
			this.SignatureValue = _crlObj.Signature.GetBytes();
			this.Extensions = X509Extensions.GetInstance(toSignCrl.Extensions);
			X509Extension crlIssuingDistributionPoint;
			if(this.Extensions.TryGet(Oids.X509ExtensionIssuingDistributionPoint, out crlIssuingDistributionPoint)) {
				// specifies a different distribution point for the certificates revoked in this CRL
				var decodedIdp = BC.Asn1.X509.IssuingDistributionPoint.GetInstance(
					InternalUtil.ToAsn1Object(
						crlIssuingDistributionPoint.ValueEncoded
					)
				);
				if(decodedIdp.DistributionPoint != null) {
					// Only a full-name distribution point is supported; a name relative to the
					// issuer makes the whole CRL unreadable.
					if(decodedIdp.DistributionPoint.PointType != BC.Asn1.X509.DistributionPointName.FullName) {
						throw new Exception(Resources.ErrorCRLDpNotFullName);
					}
					this.DistributionPointFullName = GeneralNames.GetInstance(
						(BC.Asn1.X509.GeneralNames)decodedIdp.DistributionPoint.Name
					);
				}
				this.OnlyContainsUserCerts = decodedIdp.OnlyContainsUserCerts;
				this.OnlyContainsCACerts = decodedIdp.OnlyContainsCACerts;
				if(decodedIdp.OnlySomeReasons != null) {
					// OnlyReasons stays null when the extension gives no reasons, which means
					// every reason is covered, not none.
					this.OnlyReasons = decodedIdp.OnlySomeReasons.ToRevocationReasonList();
				}
				// When the extension is absent all these flags stay false, so the CRL is treated
				// as direct and unrestricted.
				this.IsIndirectCrl = decodedIdp.IsIndirectCrl;
				this.OnlyContainsAttributeCerts = decodedIdp.OnlyContainsAttributeCerts;
			}
		}

		#endregion

		#region Public properties

		/// <summary>
		/// The name of <see cref="PKCertificate"/> who signed this CRL
		/// </summary>
		public Name IssuerName {
			get {
				return _issuerName;
			}
			private set {
				_issuerName = value;
			}
		}

		/// <summary>
		/// The date of creation of this CRL. 
		/// </summary>
		public DateTimeOffset ThisUpdate {
			get {
				return _thisUpdate;
			}
			private set {
				_thisUpdate = value;
			}
		}

		/// <summary>
		/// The date for which the issuer commits to publishing a new CRL
		/// </summary>
		public DateTimeOffset NextUpdate {
			get {
				return _nextUpdate;
			}
			private set {
				_nextUpdate = value;
			}
		}

		/// <summary>
		/// The signature algorithm used to sign the CRL
		/// </summary>
		public SignatureAlgorithm SignatureAlgorithm {
			get {
				return _signatureAlgorithm;
			}
			private set {
				_signatureAlgorithm = value;
			}
		}

		/// <summary>
		/// The signature made by the issuer
		/// </summary>
		public byte[] SignatureValue {
			get {
				return _signatureValue;
			}
			private set {
				_signatureValue = value;
			}
		}

		/// <summary>
		/// The CRL extensions
		/// </summary>
		public X509Extensions Extensions {
			get {
				return _extensions;
			}
			private set {
				_extensions = value;
			}
		}

		/// <summary>
		/// The final recipient in the CRL distribution points (overrides the
		/// distribution point in the certificate)
		/// </summary>
		public GeneralNames DistributionPointFullName {
			get {
				return _distributionPointFullName;
			}
			private set {
				_distributionPointFullName = value;
			}
		}

		/// <summary>
		/// Indicates if this CRL only contains revocation entries for end-user
		/// certificates
		/// </summary>
		public bool OnlyContainsUserCerts {
			get {
				return _onlyContainsUserCerts;
			}
			private set {
				_onlyContainsUserCerts = value;
			}
		}

		/// <summary>
		/// Indicates if this CRL only contains revocation entries for certificate-authority certificates
		/// </summary>
		public bool OnlyContainsCACerts {
			get {
				return _onlyContainsCACerts;
			}
			private set {
				_onlyContainsCACerts = value;
			}
		}

		/// <summary>
		/// Indicates which revocation reasons are found in this CRL (if none indicated,
		/// the CRL contains entries with any revocation reasons)
		/// </summary>
		public List<RevocationReasons> OnlyReasons {
			get {
				return _onlyReasons;
			}
			private set {
				_onlyReasons = value;
			}
		}

		/// <summary>
		/// Indicates if this CRL is indirect
		/// </summary>
		public bool IsIndirectCrl {
			get {
				return _isIndirectCrl;
			}
			private set {
				_isIndirectCrl = value;
			}
		}

		/// <summary>
		/// Indicates if this CRL only contains revocation entries for attribute
		/// certificates
		/// </summary>
		public bool OnlyContainsAttributeCerts {
			get {
				return _onlyContainsAttributeCerts;
			}
			private set {
				_onlyContainsAttributeCerts = value;
			}
		}
		#endregion

		#region Internal and protected properties

		/// <summary>
		/// The Authority Information Access extension of this CRL
		/// </summary>
		protected internal AuthorityInformationAccess AuthorityInformationAccess {
			get {
				// The flag records that the lookup ran, so a missing extension (null) is not
				// looked up again on each access.
				if(!_gotAia) {
					_aia = this.Extensions.GetAuthorityInformationAccess();
					_gotAia = true;
				}
				return _aia;
			}
		}

		/// <summary>
		/// The URI of the certificate for the issuer of this CRL
		/// </summary>
		public Uri CAIssuersUri {
			get {
				if(this.AuthorityInformationAccess == null) return null;
				return this.AuthorityInformationAccess.CAIssuersUri;
			}
		}

		/// <summary>
		/// The identifier of the issuer's public key
		/// </summary>
		public byte[] IssuerKeyIdentifier {
			get {
				// Same pattern: a null key identifier is cached as well through the separate flag.
				if(!_gotIssuerKeyIdentifier) {
					_issuerKeyIdentifier = this.Extensions.GetAuthorityKeyIdentifier();
					_gotIssuerKeyIdentifier = true;
				}
				return _issuerKeyIdentifier;
			}
		}

		/// <summary>
		/// The sequential number of this CRL, or <c>null</c> if not available
		/// </summary>
		public BigInteger? CrlNumber {
			get {
				// A CRL without the number extension keeps returning null without re-reading the
				// extensions.
				if(!_gotCrlNumber) {
					_crlNumber = this.Extensions.GetCrlNumber();
					_gotCrlNumber = true;
				}
				return _crlNumber;
			}
		}

		internal byte[] ThumbprintSHA1 {
			get {
				// Computed once from the encoded value and kept; the digest is reused by
				// GetHashCode.
				if(_thumbprintSHA1 == null) {
					_thumbprintSHA1 = DigestAlgorithm.SHA1.ComputeHash(this.EncodedValue);
				}
				return _thumbprintSHA1;
			}
		}

		internal byte[] ThumbprintSHA256 {
			get {
				if(_thumbprintSHA256 == null) {
					_thumbprintSHA256 = DigestAlgorithm.SHA256.ComputeHash(this.EncodedValue);
				}
				return _thumbprintSHA256;
			}
		}
		#endregion

		/// <summary>
		/// Accepts PEM or BER input; any decoding failure is wrapped in one error with the cause
		/// kept as inner exception.
		/// </summary>
		private static BC.Asn1.X509.CertificateList decodeCrl(byte[] crlContent) {
			try {
				return BC.Asn1.X509.CertificateList.GetInstance(
					InternalUtil.ReadPemOrBer(crlContent, PemObjects.Crl)
				);
			} catch(Exception ex) {
				throw new Exception(Resources.ErrorReadingCrl, ex);
			}
		}

		/// <summary>
		/// Returns true with the entry's date and reason when the certificate is listed; when not,
		/// the outputs stay at MaxValue and Unspecified. Serial numbers alone are matched first,
		/// then the issuer for indirect CRLs.
		/// </summary>
		internal bool ContainsCertificate(Certificate cert, out DateTimeOffset revocationDate, out RevocationReasons reason) {
			revocationDate = DateTimeOffset.MaxValue;
			reason = RevocationReasons.Unspecified;

			var crlIssuer = this.IssuerName;

			foreach(BC.Asn1.X509.CrlEntry crlEntry in this.GetCrlEntries()) {
				if(crlEntry.UserCertificate.ToNetBigInteger().Equals(cert.SerialNumber)) {
					X509Extensions extensions = null;
					X509Extension certIssuer;
					// In an indirect CRL, a certificate issuer extension on an entry applies to
					// that entry; crlIssuer is a local carried across iterations, so a later entry
					// without the extension keeps the issuer last set.
					if(this.IsIndirectCrl) {
						extensions = X509Extensions.GetInstance(crlEntry.Extensions);
						if(extensions.TryGet(Oids.X509ExtensionCertificateIssuer, out certIssuer)) {
							crlIssuer = GeneralNames.Decode(certIssuer.ValueEncoded).GetName();
						}
					}

					bool issuerMatches;
					if(!this.IsIndirectCrl) {
						issuerMatches = true;
					} else {
						// resolve complete certificate issuer name (the entry may specify only a part
						// of the full name, e.g. only the Common Name)
						var fullCertificate = cert as PKCertificate;
						if(fullCertificate != null) {
							issuerMatches = fullCertificate.IssuerName.IsEquivalent(crlIssuer);
						} else {
							// Issuer matching in an indirect CRL needs the full certificate's
							// issuer name; a bare Certificate cannot be checked.
							throw new NotSupportedException();
						}
					}

					if(issuerMatches) {
						revocationDate = crlEntry.RevocationDate.ToDateTimeOffset();
						X509Extension codeExtension;
						// Reuses the extensions already decoded for indirect CRLs and only decodes
						// them here for direct ones.
						if(
							(extensions ?? X509Extensions.GetInstance(crlEntry.Extensions))
							.TryGet(Oids.X509ExtensionCrlReasons, out codeExtension)
						) {
							var codeEnum = BC.Asn1.DerEnumerated.GetInstance(
								InternalUtil.ToAsn1Object(codeExtension.ValueEncoded)
							).Value.IntValue;
							// The enumerated value is cast straight to RevocationReasons, so the
							// enum's numbers must match the CRL reason codes.
							reason = (RevocationReasons)codeEnum;
						}
						return true;
					}
				}
			}

			return false;
		}

		internal PKCertificate TryFindIssuer(Stores.ICertificateStore certStore, Certificate cert) {
			// The already known issuer is reused only if it passes the same name and key checks as
			// a store candidate.
			if(cert.IssuerFound && candidateIssuerMatches(cert.Issuer)) return cert.Issuer;

			return InternalUtil.LocateCertificate(
				certStore,
				this.IssuerName,
				this.IssuerKeyIdentifier,
				this.AuthorityInformationAccess,
				candidateIssuerMatches
			);
		}

		private bool candidateIssuerMatches(PKCertificate candidate) {
			if(candidate == null) return false;
			if(!this.IssuerName.IsEquivalent(candidate.SubjectName)) return false;
			// Key identifiers are compared only when both sides have one; otherwise the costlier
			// signature check decides.
			if(this.IssuerKeyIdentifier != null && candidate.SubjectKeyIdentifier != null) {
				// match by key identifier
				return InternalUtil.ByteArraySequenceEqual(
					this.IssuerKeyIdentifier,
					candidate.SubjectKeyIdentifier
				);
			} else {
				// verify if the candidate's public key can verify the crl's signature
				return this.SignatureAlgorithm.VerifyData(
					candidate.SubjectPublicKey,
					this.TbsCertListEncoded, this.SignatureValue
				);
			}
		}

		#region Decoding

		/// <summary>
		/// Decodes an encoded CRL.
		/// </summary>
		/// <param name="crlContent">A byte array containing the encoded CRL</param>
		/// <returns>A new instance of <see cref="Crl"/></returns>
		public static Crl Decode(byte[] crlContent) {
			return new Crl(decodeCrl(crlContent));
		}

		internal static Crl GetInstance(BC.Asn1.X509.CertificateList crlObj) {
			return new Crl(crlObj);
		}

		internal static Crl GetInstance(BC.Asn1.Asn1Object obj) {
			try {
				return GetInstance(BC.Asn1.X509.CertificateList.GetInstance(obj));
			} catch(Exception ex) {
				throw new Exception(Resources.ErrorReadingCrl, ex);
			}
		}
		#endregion

		internal BC.Asn1.Asn1Encodable GetAsn1Object() {
			return _crlObj;
		}

		#region Equality operators and methods

		/// <summary>
		/// Checks if this object is equal to another.
		/// </summary>
		/// <param name="other"></param>
		/// <returns><c>true</c> if <paramref name="other"/> contains the same CRL.</returns>
		public override bool Equals(object other) {
			if(other == null) return false;
			if(ReferenceEquals(other, this)) return true;
			if(!(other is Crl)) return false;

			// Signatures are compared first as a cheap filter before the full encodings.
			if(!InternalUtil.ByteArraySequenceEqual(this.SignatureValue, ((Crl)other).SignatureValue)) {
				return false;
			}
			if(!InternalUtil.ByteArraySequenceEqual(this.EncodedValue, ((Crl)other).EncodedValue)) {
				return false;
			}
			return true;
		}
		/// <summary>
		/// Returns the hash code for this object.
		/// </summary>
		/// <returns>The hash code for this object</returns>
		public override int GetHashCode() {
			// Falls back to the identity hash when no encoding is available, matching the
			// reference check in Equals.
			if(this.EncodedValue == null) return base.GetHashCode();
			return InternalUtil.DeriveHashCodeFromByteArray(this.ThumbprintSHA1);
		}

		/// <summary>
		/// The DER encoding of the CRL.
		/// </summary>
		public byte[] EncodedValue => _loadedEncodedValue.GetValue(encodeToDer);

		internal byte[] TbsCertListEncoded => encodeTbsToDer();

		internal System.Collections.IEnumerable GetCrlEntries() => _loadedEntries.GetValue(getCrlEntries);

		private byte[] encodeToDer() {
			return _crlObj.GetDerEncoded();
		}

		private byte[] encodeTbsToDer() {
			return _crlObj.TbsCertList.GetDerEncoded();
		}

		private System.Collections.IEnumerable getCrlEntries() {
			return _crlObj.TbsCertList.GetRevokedCertificateEnumeration();
		}
		#endregion
	}
}
