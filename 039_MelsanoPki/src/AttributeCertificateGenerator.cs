using Org.BouncyCastle.Asn1.X509;
using Melsano.Pki.Util.Licensing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using BcAttributeCertificateInfo = Org.BouncyCastle.Asn1.X509.AttributeCertificateInfo;
using BcAttrX509 = Org.BouncyCastle.Asn1.X509.AttributeX509;
using BcAuthorityInformationAccess = Org.BouncyCastle.Asn1.X509.AuthorityInformationAccess;
using BcDerBitString = Org.BouncyCastle.Asn1.DerBitString;
using BcDerGeneralizedTime = Org.BouncyCastle.Asn1.DerGeneralizedTime;
using BcDerNull = Org.BouncyCastle.Asn1.DerNull;
using BcDerObjectIdentifier = Org.BouncyCastle.Asn1.DerObjectIdentifier;
using BcDerSequence = Org.BouncyCastle.Asn1.DerSequence;
using BcDerSet = Org.BouncyCastle.Asn1.DerSet;
using BcGeneralName = Org.BouncyCastle.Asn1.X509.GeneralName;
using BcX509GeneralNames = Org.BouncyCastle.Asn1.X509.GeneralNames;
using BC = Org.BouncyCastle;

namespace Melsano.Pki
{
	/// <summary>
	/// Class for generating Attribute Certificates.
	/// </summary>
	/// <see cref="AttributeCertificate"/>
	/// <seealso href="http://tools.ietf.org/html/rfc5755">RFC 5755 (Internet X.509 Public Key Infrastructure Attribute Certificate Profile for Authorization)</seealso>
	public class AttributeCertificateGenerator
    {
		private List<string> _warnings;
		private DateTimeOffset? _notBefore;
		private DateTimeOffset? _notAfter;
		private BigInteger? _serialNumber;

		private PKCertificate _holderCertificate;
		private Name _holderName;

		private PKCertificate _issuer;
		private PKCertificateWithKey _issuerWithKey;

		private Dictionary<string, List<byte[]>> _attributes;

		private bool _noRevocationAvailable;
		private Uri _crlDistributionPointUri;
		private Uri _caIssuersUri;
		private Uri _ocspUri;

		private SignatureAlgorithm _signatureAlg;
		private byte[] _presignature;
		private AttributeCertificateInfo cInfo;

		/// <summary>
		/// Constructs an instance of this class.
		/// </summary>
		public AttributeCertificateGenerator()
		{
			// The license check runs here and again in verifyStartParameters, so both constructing
			// and building the structure need the CA feature.
			Melsano.Pki.Util.Licensing.LicenseManager.Check(Melsano.Pki.Util.Licensing.Features.CA);

			_warnings = new List<string>();
			_attributes = new Dictionary<string, List<byte[]>>();
            // Authority Key Identifier is on by default; it is taken from the issuer's subject key
            // identifier, generated when the issuer has none.
            this.IncludeAuthorityKeyIdExtension = true;
		}

        /// <summary>
        /// Gets or sets a boolean indicating whether the Authority Key Identifier extension
        /// will be included in the AC.
        /// </summary>
        /// <value>
        /// True if the Authority Key Identifier extension must be included in the certificate,
        /// false otherwise. The default value is <c>true</c>.
        /// </value>
        public bool IncludeAuthorityKeyIdExtension { get; set; }

		/// <summary>
		/// Gets a list of warnings related to this certificate.
		/// </summary>
		public List<string> Warnings
		{
			get { return _warnings; }
		}

		/// <summary>
		/// Sets the validity of this certificate. 
		/// </summary>
		/// <param name="start">The lower limit of the validity period, inclusive.</param>
		/// <param name="end">The upper limit of the validity period, inclusive.</param>
		public void SetValidity(DateTimeOffset start, DateTimeOffset end)
		{
			_notBefore = start;
			_notAfter = end;
		}

		/// <summary>
		/// Sets the validity of this certificate to a given period from now.
		/// </summary>
		/// <param name="period">The period from now to when this certificate expires.</param>
		public void SetValidityFromNow(TimeSpan period)
		{
			// PkiTimeProvider.Now is read twice, so start and end may come from slightly different
			// instants; the period is added to the second reading.
			SetValidity(PkiTimeProvider.Now, PkiTimeProvider.Now + period);
		}

        /// <summary>
        /// Sets the signature algorithm to be used in the certificate.
        /// </summary>
        /// <remarks>
        /// The algorithm must be compatible with the issuer's public key algorithm. For instance, a
        /// signature algorithm of type {@link SignatureAlgorithm.RsaSha1} can be used when the issuer has an RSA
        /// key pair.
        /// </remarks>
        /// <param name="signatureAlg">The signature algorithm to be used in the AC.</param>
        public void SetSignatureAlgorithm(SignatureAlgorithm signatureAlg)
        {
            _signatureAlg = signatureAlg;
        }

		/// <summary>
		/// Sets the AC's serial number.
		/// </summary>
		/// <remarks>
		/// The serial number must be unique in the context of the AC Issuer.
		/// </remarks>
		/// <param name="serialNumber">The serial number for this AC.</param>
		public void SetSerialNumber(BigInteger serialNumber)
		{
			_serialNumber = serialNumber;
		}

		/// <summary>
		/// Generate a serial number for the AC that is cryptographically unique.
		/// </summary>
		/// <returns>The newly created serial number, a 17-byte positive integer.</returns>
		public BigInteger GenerateUniqueSerialNumber()
		{
			// The GUID gives 16 bytes and the zero byte appended last becomes the most significant
			// byte of the little-endian BigInteger, so the sign bit is clear and the value is
			// never negative.
			var bytes = Guid.NewGuid().ToByteArray().Concat(new byte[1]).ToArray(); // 17 bytes is always positive, guaranteed
			// BigInteger reads the array little-endian, so the extra zero byte is the top byte and
			// only serves to keep the value positive.
			var serialNumber = new BigInteger(bytes);
			// Also stores the value, so a later SetSerialNumber call overrides it and the reverse
			// is also true.
			SetSerialNumber(serialNumber);
			return serialNumber;
		}

		/// <summary>
		/// Sets the certificate of this AC's holder, to which the AC will be linked.
		/// An alternative to this method is to use the <see cref="SetHolderName"/>
		/// method.
		/// </summary>
		/// <param name="holderCertificate">The certificate of this AC's holder.</param>
		public void SetHolderPKCertificate(PKCertificate holderCertificate)
		{
			_holderCertificate = holderCertificate;
		}

		/// <summary>
		/// Sets this AC's holder name to which the AC will be linked.
		/// An alternative to this method is to use the <see cref="SetHolderPKCertificate"/>
		/// method.
		/// </summary>
		/// <param name="name">The this AC's holder name.</param>
		public void SetHolderName(Name name)
		{
			_holderName = name;
		}

		/// <summary>
		/// The issuer certificate to be used in the AC.
		/// </summary>
		/// <remarks>
		/// An alternative to this method is to use the <see cref="SetIssuer(PKCertificateWithKey)"/>
		/// method.
		/// </remarks>
		/// <param name="issuer">The issuer certificate to be used in the AC</param>
		public void SetIssuer(PKCertificate issuer)
		{
			_issuer = issuer;
		}

		/// <summary>
		/// Sets the issuer certificate, with its key, to be used in the AC.
		/// </summary>
		/// <remarks>
		/// An alternative to this method is to use the <see cref="SetIssuer(PKCertificate)"/>
		/// method.
		/// </remarks>
		/// <param name="issuerWithKey">The issuer certificate, with its key, to be used in the AC.</param>
		public void SetIssuer(PKCertificateWithKey issuerWithKey)
		{
			_issuerWithKey = issuerWithKey;
			// Setting the issuer with its key also sets the plain issuer, so the later
			// SetIssuer(PKCertificate) call can replace the certificate but keeps this key.
			_issuer = issuerWithKey.Certificate;
		}

		/// <summary>
		/// Adds a raw attribute to the AC's extensions.
		/// </summary>
		/// <remarks>
		/// This method is intended to be used for custom AC attributes, for which this lower level
		/// version is necessary. For <a href="http://tools.ietf.org/html/rfc5755#section-4.4.6">
		/// X.509 standard attributes</a> it might be more convenient to use the
		/// <see cref="AddAttribute(string, object)"/> (overriden) method.
		/// </remarks>
		/// <param name="oid">The attribute's OID.</param>
		/// <param name="encodedValue">The attribute's value, ASN.1 DER-encoded.</param>
		public void AddRawAttribute(string oid, byte[] encodedValue)
		{
			AddRawAttribute(oid, new[] { encodedValue });
		}

		/// <summary>
		/// Adds a raw attribute to the AC's extensions.
		/// </summary>
		/// <remarks>
		/// This method is intended to be used for custom AC attributes, for which this lower level
		/// version is necessary. For <a href="http://tools.ietf.org/html/rfc5755#section-4.4.6">
		/// X.509 standard attributes</a> it might be more convenient to use the
		/// <see cref="AddAttribute(string, object)"/> (overriden) method.
		/// </remarks>
		/// <param name="oid">The attribute's OID.</param>
		/// <param name="encodedValues">The attribute's values, ASN.1 DER-encoded.</param>
		public void AddRawAttribute(string oid, IEnumerable<byte[]> encodedValues)
		{
			List<byte[]> values;
			// Repeated calls with the same OID append values to one attribute rather than creating
			// a second attribute with that OID.
			if (!_attributes.TryGetValue(oid, out values))
			{
				values = new List<byte[]>();
				_attributes[oid] = values;
			}

			// The byte arrays are kept by reference, so changing them after this call changes what
			// is encoded later.
			values.AddRange(encodedValues);
		}

		/// <summary>
		/// Adds an attribute of any ASN.1 type to the AC.
		/// </summary>
		/// <param name="oid">The attribute's OID.</param>
		/// <param name="value">The attribute's value.</param>
		public void AddAttribute<T>(string oid, T value)
		{
			var attr = Melsano.Pki.Asn1.Asn1Util.DerEncode(value);

			AddRawAttribute(oid, attr);
		}

		/// <summary>
		/// Adds a multi-valued attribute of any ASN.1 type to the AC.
		/// </summary>
		/// <param name="oid">The attribute's OID.</param>
		/// <param name="values">The attribute's values.</param>
		public void AddAttribute<T>(string oid, IEnumerable<T> values)
		{
			// The Select is lazy, but AddRange enumerates it at once, so every value is encoded
			// during this call.
			var attrs = values.Select(v => Melsano.Pki.Asn1.Asn1Util.DerEncode(v));

			AddRawAttribute(oid, attrs);
		}

		/// <summary>
		/// Sets the AC to have the <a href="http://tools.ietf.org/html/rfc5280#section-4.2.1.15">
		/// No Revocation Available</a> extension.
		/// </summary>
		/// <remarks>
		/// This method will set the AC's noRevAvail extension. The presence of
		/// this extension means that the AC issuer commits to not revoking this AC prior to its
		/// expiration.
		/// This extension is mutually exclusive to that conveyed by {@link #setCrlDistributionPoint(Uri)}
		/// and {@link #setOcspUri(Uri)}, since either the revocation status will be
		/// verified or there is a commitment to not revoke it.
		/// </remarks>
		public void SetExtensionNoRevocationAvailable()
		{
			_noRevocationAvailable = true;
		}

		/// <summary>
		/// Sets the CRL Distribution Point URI to be inserted in the generated AC.
		/// </summary>
		/// <param name="uri">The URI to be used in the AC's verification.</param>
		public void SetCrlDistributionPoint(Uri uri)
		{
			_crlDistributionPointUri = uri;
		}

		/// <summary>
		/// Sets the "CA Issuers" to be inserted in the X.509 extension AuthorityInfoAccess
		/// in the generated AC.
		/// </summary>
		/// <param name="caIssuersUri">The "CA Issuers" URI to be used in the extension.</param>
		public void SetCAIssuersUri(Uri caIssuersUri)
		{
			_caIssuersUri = caIssuersUri;
		}

        /// <summary>
        /// Sets the OCSP URI to be inserted in the generated AC.
        /// </summary>
        /// <param name="ocspUri">The OCSP URI to be used in te AC's verification.</param>
        public void SetOcspUri(Uri ocspUri)
        {
            _ocspUri = ocspUri;
        }

		/// <summary>
		/// Instead of passing the issuer certificate with its key to compute the
		/// signature when <see cref="Generate()"/> is called, this method can be used to
		/// set the AC's signature (and the underlying to-be-signed value).
		/// </summary>
		/// <remarks>
		/// The signature algorithm will be derived from the internal structure of the
		/// to-be-signed data and will override any call to SetSignatureAlgorithm.
		/// </remarks>
		/// <param name="signature">The AC's signature.</param>
		/// <param name="toSignBytes">The to-be-signed value of the AC, which is obtained through
		/// a call to <see cref="GenerateToSignBytes()"/>.</param>
		public void SetPrecomputedSignature(byte[] signature, byte[] toSignBytes)
		{
			if (signature == null)
				throw new ArgumentNullException("signature");
			if (toSignBytes == null)
				throw new ArgumentNullException("toSignBytes");

			// The parsed structure replaces any earlier one, so Generate signs exactly these bytes
			// and does not rebuild them from the current settings.
			cInfo = BC.Asn1.X509.AttributeCertificateInfo.GetInstance(toSignBytes.ToAsn1Object());
			// The algorithm is read from the to-be-signed data and overrides any earlier
			// SetSignatureAlgorithm, keeping the outer algorithm identifier consistent with the
			// inner one.
			_signatureAlg = SignatureAlgorithm.GetInstance(cInfo.Signature);

			_presignature = signature;
		}

		/// <summary>
		/// Gets the bytes of the to-be-signed value. In association with
		/// <see cref="SetPrecomputedSignature(byte[], byte[])"/> one can externally
		/// sign these bytes of the certificate rather than using an X.509 certificate
		/// store to do so.
		/// </summary>
		/// <remarks>
		/// If setting the signature explicitly, it is a requirement that all
		/// the parameters are set as normal, except the signing certificate. For instance,
		/// if you intend to set an rsaSha256WithRsa signature algorithm, make sure to call
		/// <see cref="SetSignatureAlgorithm"/> with the proper signature algorithm prior
		/// to calling this method.
		/// </remarks>
		/// <returns>The to-be-signed bytes of the AC.</returns>
		public byte[] GenerateToSignBytes()
		{
			// Every call rebuilds the structure from the current settings and overwrites any
			// structure stored from SetPrecomputedSignature.
			generateACInfo();

			return cInfo.GetEncoded();
		}

		/// <summary>
		/// Generates the ACInfo object internally represented in this generator.
		/// </summary>
		private void generateACInfo()
		{
			// All required fields are checked before anything is built, so the Value reads below
			// on nullable fields cannot fail.
			verifyStartParameters();

			var gen = new V2AttributeCertificateInfoGenerator();

			// This MUST consist of either of these two:

			// 1.  The issuer name and serial number for the PKC of the entity
			//     whose privilege attributes are specified in this
			//     attribute certificate. The privilege attributes may be
			//     specified for a specific device or application that has
			//     access to the entity's public-key private-key pair.

			// 2.  A digest of the PKC, the CRL, or the Attribute Certificate
			//     of the entity whose privilege attributes are specified in this
			//     attribute certificate (also specifying the digest algorithm used.)
			Holder holder;
            // verifyStartParameters allows exactly one of the holder name and the holder
            // certificate, so the else branch always has a certificate.
            if (_holderName != null)
            {
				holder = new Holder(new BcX509GeneralNames(new BcGeneralName(_holderName.Asn1Object)));
            }
			else
			{
				var genName = new BcX509GeneralNames(new BcGeneralName(_holderCertificate.IssuerName.Asn1Object));
				var serial = new BC.Asn1.DerInteger(_holderCertificate.SerialNumber.ToBCBigInteger());

				holder = new Holder(new IssuerSerial(genName, serial));
            }
			gen.SetHolder(holder);

			// This provides the name of the issuer of the attribute certificate.
			var aci = new AttCertIssuer(new V2Form(new BcX509GeneralNames(new BcGeneralName(_issuer.SubjectName.Asn1Object))));

			gen.SetIssuer(aci);

			gen.SetSignature(new AlgorithmIdentifier(new BcDerObjectIdentifier(_signatureAlg.Oid)));
			gen.SetSerialNumber(_serialNumber.Value.ToDerInteger());

			gen.SetStartDate(new BcDerGeneralizedTime(_notBefore.Value.UtcDateTime));
			gen.SetEndDate(new BcDerGeneralizedTime(_notAfter.Value.UtcDateTime));

			// loop through the attributes, adding them to the request
			foreach (var e in _attributes)
			{
				var set = new BC.Asn1.Asn1EncodableVector();

				foreach (var raw in e.Value)
				{
					set.AddObject(raw.ToAsn1Object());
				}
				gen.AddAttribute(new BcAttrX509(new BcDerObjectIdentifier(e.Key), new BcDerSet(set)));
			}

			var extGen = new Org.BouncyCastle.Asn1.X509.X509ExtensionsGenerator();
			{
				var accessDescriptions = new List<AccessDescription>();
				if (_caIssuersUri != null)
				{
					var derOid = new BcDerObjectIdentifier(Oids.AccessDescriptionCAIssuers);
					var generalName = new BcGeneralName(BcGeneralName.UniformResourceIdentifier, _caIssuersUri.AbsoluteUri);
					accessDescriptions.Add(new AccessDescription(derOid, generalName));
				}

				if (_ocspUri != null)
				{
					var ocspName = new BcGeneralName(BcGeneralName.UniformResourceIdentifier, _ocspUri.AbsoluteUri);
					accessDescriptions.Add(new AccessDescription(AccessDescription.IdADOcsp, ocspName));
				}

				if (accessDescriptions.Count > 0)
				{
					var authorityInformationAccess = new BcAuthorityInformationAccess(accessDescriptions.ToArray());
					extGen.AddExtension(new BcDerObjectIdentifier(Oids.X509ExtensionAuthorityInformationAccess), false, authorityInformationAccess);
				}

				if (_crlDistributionPointUri != null)
				{
					var seq = new BC.Asn1.Asn1EncodableVector();
					var distPoint = new DistributionPoint(
						new DistributionPointName(new BcX509GeneralNames(new BcGeneralName(BcGeneralName.UniformResourceIdentifier, _crlDistributionPointUri.AbsoluteUri))),
						null, null);
					seq.AddObject(distPoint);

					extGen.AddExtension(new BcDerObjectIdentifier(Oids.X509ExtensionCrlDistributionPoints), false, new BcDerSequence(seq));
				}

				// verifyStartParameters rejects this flag together with a CRL distribution point,
				// but not together with the OCSP URI.
				if (_noRevocationAvailable)
				{
					extGen.AddExtension(new BcDerObjectIdentifier(Oids.X509ExtensionNoRevocationAvailable), false, BcDerNull.Instance);
				}

				if (IncludeAuthorityKeyIdExtension)
				{
					var idBytes = _issuer.GetOrGenerateSubjectKeyIdentifier();
					extGen.AddExtension(new BcDerObjectIdentifier(Oids.X509ExtensionAuthorityKeyIdentifier), false, new AuthorityKeyIdentifier(idBytes));
				}

				gen.SetExtensions(extGen.Generate());

				// The result is stored in cInfo for signing and encoding.
				cInfo = gen.GenerateAttributeCertificateInfo();
			}
		}

        /// <summary>
        /// Generates the AC with the assigned parameters.
        /// </summary>
        /// <param name="validate">Whether the generated AC's content should be validated.</param>
        /// <returns>The generate AC with the assigned parameters.</returns>
		public AttributeCertificate Generate(bool validate = true)
		{
			// A structure set by SetPrecomputedSignature is reused, since the signature covers
			// those bytes; otherwise the structure is rebuilt from the current settings.
			if (cInfo == null || _presignature == null)
			{
				generateACInfo();
			}

			verifyCompleteParameters(validate);

			// A precomputed signature takes priority; otherwise the issuer key signs the DER
			// encoding of the structure. verifyCompleteParameters makes sure one of the two
			// exists.
			byte[] signature = _presignature ?? _issuerWithKey.SignData(_signatureAlg, cInfo.GetDerEncoded());

			var bcCert = new BC.Asn1.X509.AttributeCertificate(cInfo, new AlgorithmIdentifier(new BcDerObjectIdentifier(_signatureAlg.Oid)), new BcDerBitString(signature));

			var encoded = bcCert.GetDerEncoded();

			Melsano.Pki.Stores.ICertificateStore issuerStore = null;
			if (_issuer != null)
			{
				// The issuer certificate is given to the decoder through a memory store so the
				// decoded AC can be linked to its issuer.
				issuerStore = new Stores.MemoryCertificateStore(new[] { _issuer });
			}

			// The AC is re-encoded and decoded again, so the returned object reflects exactly the
			// bytes that were produced.
			var tbsCert = AttributeCertificate.Decode(encoded, issuerStore);

			if (validate)
			{
				// Validation will fail if any of the following conditions are true
				// - The certificate is not within the validity period (note that the PkiTimeProvider is used)
				var validationResults = tbsCert.Validate(new CertificateValidationOptions((ITrustArbitrator)null) { ValidateIssuer = false, ValidateRevocationStatus = false });
				if (!validationResults.IsValid)
				{
					throw new ValidationException(validationResults);
				}
			}

			return tbsCert;
		}

		/// <summary>
		/// Verify the start parameters required to compute the to-be-signed structure of the AC.
		/// The current method parameters must all be set.
		/// </summary>
		private void verifyStartParameters()
		{
			Melsano.Pki.Util.Licensing.LicenseManager.Check(Melsano.Pki.Util.Licensing.Features.CA);
			// Both validity bounds are needed; the shown code does not check that the start comes
			// before the end.
			if (!_notBefore.HasValue || !_notAfter.HasValue)
			{
				throw new InvalidOperationException(t.A(1625961382));
			}

			if (!_serialNumber.HasValue)
			{
				throw new InvalidOperationException(t.A(1625961345));
			}

			if (_holderCertificate == null && _holderName == null)
			{
				throw new InvalidOperationException(t.A(1625961445));
			}
			if (_holderCertificate != null && _holderName != null)
			{
				throw new InvalidOperationException(t.A(1625961262));
			}

			if (_issuer == null)
			{
				throw new InvalidOperationException(t.A(1625961333));
			}


			// An AC must carry at least one attribute.
			if (_attributes.Count == 0)
			{
				throw new InvalidOperationException(t.A(1625959586));
			}

			if (_signatureAlg == null)
			{
				throw new InvalidOperationException(t.A(1625959613));
			}
			// The signature algorithm's key algorithm must match the issuer's subject public key
			// algorithm.
			if (_signatureAlg.PKAlgorithm != _issuer.SubjectPKAlgorithm)
			{
				throw new InvalidOperationException(t.A(1625959659));
			}

			if (_crlDistributionPointUri != null && _noRevocationAvailable)
			{
				throw new InvalidOperationException(t.A(1625959473));
			}

			// Having neither a CRL point nor the no-revocation extension only adds a warning and
			// does not stop generation.
			if (_crlDistributionPointUri == null && !_noRevocationAvailable)
			{
				_warnings.Add(t.A(1625959849));
			}
		}

		/// <summary>
		/// Verify the complete AC for its integrity, already considering the certificate
		/// as signed. This method serves as a last check to see if none of the fields of
		/// this TBS generator are invalid.
		/// </summary>
		private void verifyCompleteParameters(bool validateDn)
		{
			// Signing requires either the issuer key or a precomputed signature.
			if (_issuerWithKey == null && _presignature == null)
			{
				throw new InvalidOperationException(t.A(1625959897));
			}

			if (validateDn)
			{
				if (_issuer == null)
				{
					throw new InvalidOperationException(t.A(1625959782));
				}
			}
		}
    }
}
