/*
 * Collects certificate types: chain exceptions, an OCSP certificate identifier, policy and
 * qualifier decoders, references read from OtherCertID, search predicates over PKCertificate, a
 * qualified-certificate type statement, validation options and attribute decoders. Most decoders
 * take BouncyCastle ASN.1 objects or DER bytes, pick fields by position or OID, and expose them as
 * properties set only inside the type. CertificatePolicy passes each qualifier to the CPS or
 * user-notice decoder according to its qualifier OID. The access-identity and authentication-info
 * attributes share the SvceAuthInfo sequence parser. CertificateValidationOptions keeps
 * QuickValidation and the revocation-unknown failure level in step.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Esf;
using System;
using System.Collections.Generic;
using System.Numerics;
using BC = Org.BouncyCastle;
namespace Melsano
{
	namespace Pki
	{
		#region Melsano::Pki::CertificateChainException
		/// <summary>
		/// The constructor is internal, so code outside this library can catch this exception but
		/// not raise it.
		/// </summary>
		public class CertificateChainException : Exception
		{
			internal CertificateChainException( string message )
				: base( message )
			{
			}
		}
		#endregion
		#region Melsano::Pki::CertificateId
		/// <summary>
		/// Identifies a certificate by the hashes of its issuer's name and key and by its serial number.
		/// </summary>
		public class CertificateId
		{
			private DigestAlgorithmAndValue m_issuerNameHash;
			private DigestAlgorithmAndValue m_issuerKeyHash;
			private BigInteger m_serialNumber;
			/// <summary>
			/// The parsed OCSP CertID, returned by GetAsn1.
			/// </summary>
			private BC.Ocsp.CertificateID m_asn1; 
			
			/// <summary>
			/// Initializes a new instance of the <see cref="CertificateId"/> class.
			/// </summary>
			internal CertificateId(BC.Ocsp.CertificateID id)
			{
				// Both digest wrappers use the single hash algorithm OID of the OCSP CertID,
				// because the issuer name hash and the issuer key hash are computed with one
				// algorithm.
				this.IssuerNameHash = new DigestAlgorithmAndValue(
					DigestAlgorithm.GetInstanceByOid(id.HashAlgOid),
					id.GetIssuerNameHash()
				);
				this.IssuerKeyHash = new DigestAlgorithmAndValue(
					DigestAlgorithm.GetInstanceByOid(id.HashAlgOid),
					id.GetIssuerKeyHash()
				);
				this.SerialNumber = id.SerialNumber.ToNetBigInteger();

				// The BouncyCastle object is kept next to the converted properties, so GetAsn1
				// returns the parsed structure instead of rebuilding it.
				m_asn1 = id;
			}

			/// <summary>
			/// Gets the issuer name hash.
			/// </summary>
			public DigestAlgorithmAndValue IssuerNameHash
			{
				get { return m_issuerNameHash; }
				private set { m_issuerNameHash = value; }
			}

			/// <summary>
			/// Gets the issuer key hash.
			/// </summary>
			public DigestAlgorithmAndValue IssuerKeyHash
			{
				get { return m_issuerKeyHash; }
				private set { m_issuerKeyHash = value; }
			}

			/// <summary>
			/// Gets the serial number.
			/// </summary>
			public BigInteger SerialNumber
			{
				get { return m_serialNumber; }
				private set { m_serialNumber = value; }
			}

			/// <summary>
			/// The result comes from the stored object, not from the public properties.
			/// </summary>
			internal BC.Asn1.Ocsp.CertID GetAsn1()
			{
				return m_asn1.ToAsn1Object();
			}
		}
		#endregion
		#region CertificateIssuerNotFoundException
		public class CertificateIssuerNotFoundException : Exception
		{
			private string m_subjectDisplayName;
			private string m_issuerDisplayName;

			internal CertificateIssuerNotFoundException( Certificate subject )
				: base( formatMessage( subject ) )
			{
				this.SubjectDisplayName = subject.SubjectDisplayName;
				this.IssuerDisplayName = subject.IssuerDisplayName;
			}

			public string SubjectDisplayName
			{
				get { return m_subjectDisplayName; }
				private set { m_subjectDisplayName = value; }
			}

			public string IssuerDisplayName
			{
				get { return m_issuerDisplayName; }
				private set { m_issuerDisplayName = value; }
			}

			/// <summary>
			/// Argument {0} is the subject and {1} the issuer, so the message names the issuer
			/// first. For issuer 'Root CA' and subject 'Leaf' it reads "Unable to find certificate
			/// of issuer 'Root CA' of subject 'Leaf'".
			/// </summary>
			private static string formatMessage( Certificate subject )
			{
				return string.Format(
					"Unable to find certificate of issuer '{1}' of subject '{0}'",
					subject.SubjectDisplayName,
					subject.IssuerDisplayName
				);
			}
		}
		#endregion
		#region CertificatePolicy
		public class CertificatePolicy
		{
			private string m_policyId;
			private List<CertificatePolicyQualifier> m_qualifiers;

			/// <summary>
			/// Qualifiers is always a list, empty when the PolicyInformation has none. Each
			/// qualifier goes through CertificatePolicyQualifier.GetInstance, which throws for any
			/// kind other than CPS and user notice, so one unsupported qualifier makes the whole
			/// policy fail to decode.
			/// </summary>
			private CertificatePolicy( BC.Asn1.X509.PolicyInformation policyInfo )
			{
				this.PolicyId = policyInfo.PolicyIdentifier.Id;
				this.Qualifiers = new List<CertificatePolicyQualifier>();
				if( policyInfo.PolicyQualifiers != null )
				{
					foreach( var qualifier in policyInfo.PolicyQualifiers )
					{
						this.Qualifiers.Add( CertificatePolicyQualifier.GetInstance( qualifier ) );
					}
				}
			}

			public bool IsAnyPolicy
			{
				// True only when the policy OID equals the anyPolicy constant; the qualifiers play
				// no part.
				get { return this.PolicyId == Oids.X509CertificatePolicyAny; }
			}

			public string PolicyId
			{
				get { return m_policyId; }
				private set { m_policyId = value; }
			}

			public List<CertificatePolicyQualifier> Qualifiers
			{
				get { return m_qualifiers; }
				private set { m_qualifiers = value; }
			}


			/// <summary>
			/// Accepts whatever PolicyInformation.GetInstance accepts, such as a PolicyInformation
			/// or its ASN.1 sequence.
			/// </summary>
			internal static CertificatePolicy GetInstance( object obj )
			{
				return new CertificatePolicy( BC.Asn1.X509.PolicyInformation.GetInstance( obj ) );
			}
		}
		#endregion
		#region CertificatePolicyEntry
		/// <summary>
		/// A plain settable holder with no decoding or validation; every property starts as null.
		/// </summary>
		public class CertificatePolicyEntry
		{
			private string m_oid;
			private Uri m_cpsUri;
			private IEnumerable<string> m_userNotices;

			public CertificatePolicyEntry()
			{

			}

			public string Oid
			{
				get { return m_oid; }
				set { m_oid = value; }
			}

			public Uri CpsUri
			{
				get { return m_cpsUri; }
				set { m_cpsUri = value; }
			}

			public IEnumerable<string> UserNotices
			{
				get { return m_userNotices; }
				set { m_userNotices = value; }
			}
		}
		#endregion
		#region CertificatePolicyQualifier
		public abstract class CertificatePolicyQualifier
		{
			private CertificatePolicyQualifierTypes m_type;

			protected CertificatePolicyQualifier()
			{
			}

			public CertificatePolicyQualifierTypes Type
			{
				get { return m_type; }
				protected set { m_type = value; }
			}


			/// <summary>
			/// Accepts only an ASN.1 sequence. The qualifier OID selects the CPS or user-notice
			/// decoder, and any other OID throws.
			/// </summary>
			internal static CertificatePolicyQualifier GetInstance( object obj )
			{
				if( !( obj is BC.Asn1.Asn1Sequence ) )
					throw new Exception( "Could not decode qualifier: not a sequence" + obj.GetType().FullName );

				var policyInfo = BC.Asn1.X509.PolicyQualifierInfo.GetInstance( obj );

				if( policyInfo.policyQualifierId.Id == Oids.X509CertificatePolicyQualifierTypeCps )
					return CertificatePolicyQualifierCps.GetInstance( policyInfo );
				else if( policyInfo.policyQualifierId.Id == Oids.X509CertificatePolicyQualifierTypeUserNotice )
					return CertificatePolicyQualifierUserNotice.GetInstance( policyInfo );

				throw new Exception( "Could not decode qualifier: unsupported qualifier " + policyInfo.policyQualifierId.Id );
			}
		}
		#endregion
		#region CertificatePolicyQualifierCps
		public class CertificatePolicyQualifierCps : CertificatePolicyQualifier
		{
			private string m_uri;

			private CertificatePolicyQualifierCps()
			{
				this.Type = CertificatePolicyQualifierTypes.Cps;
			}

			public string Uri
			{
				get { return m_uri; }
				private set { m_uri = value; }
			}

			internal static CertificatePolicyQualifierCps GetInstance( BC.Asn1.X509.PolicyQualifierInfo policyInfo )
			{
				// The OID is checked again so that a direct call with a user-notice qualifier
				// throws instead of being misread. The qualifier value must be an IA5String, and
				// the URI is kept as a plain string without URI parsing.
				if( policyInfo.policyQualifierId.Id != Oids.X509CertificatePolicyQualifierTypeCps )
					throw new Exception(
						$"Unexpected OID for policy qualifier; expecting {Oids.X509CertificatePolicyQualifierTypeCps}, found {policyInfo.policyQualifierId.Id}"
					);

				var uri = BC.Asn1.DerIA5String.GetInstance( policyInfo.qualifier ).GetString();

				var instance = new CertificatePolicyQualifierCps();
				instance.Uri = uri;
				return instance;
			}
		}
		#endregion
		#region CertificatePolicyQualifierUserNotice
		public class CertificatePolicyQualifierUserNotice : CertificatePolicyQualifier
		{
			private string m_organization;
			private List<int> m_noticeNumbers;
			private string m_text;

			private CertificatePolicyQualifierUserNotice()
			{
				this.Type = CertificatePolicyQualifierTypes.UserNotice;
			}

			public string Organization
			{
				get { return m_organization; }
				private set { m_organization = value; }
			}

			public List<int> NoticeNumbers
			{
				get { return m_noticeNumbers; }
				private set { m_noticeNumbers = value; }
			}

			public string ExplicitText
			{
				get { return m_text; }
				private set { m_text = value; }
			}

			internal static CertificatePolicyQualifierUserNotice GetInstance( BC.Asn1.X509.PolicyQualifierInfo policyInfo )
			{
				if( policyInfo.policyQualifierId.Id != Oids.X509CertificatePolicyQualifierTypeUserNotice )
					throw new Exception(
						$"Unexpected OID for policy qualifier; expecting {Oids.X509CertificatePolicyQualifierTypeUserNotice}, found {policyInfo.policyQualifierId.Id}"
					);

				// Organization and NoticeNumbers stay null when the notice has no noticeRef, and
				// ExplicitText stays null when explicitText is absent, so callers must check each
				// one for null.
				var notice = BC.Asn1.X509.UserNotice.GetInstance( policyInfo.qualifier );

				var instance = new CertificatePolicyQualifierUserNotice();
				
				if( notice.noticeRef != null )
				{
					instance.Organization = notice.noticeRef.organization.GetString();
					instance.NoticeNumbers = new List<int>();
					foreach( var nn in notice.noticeRef.noticeNumbers )
					{
						// Each notice number is narrowed to int; a value outside the int range
						// makes the explicit BigInteger conversion throw an OverflowException.
						instance.NoticeNumbers.Add( (int)DerInteger.GetInstance( nn ).ToNetBigInteger() );
					}
				}
				if( notice.explicitText != null )
				{
					instance.ExplicitText = notice.explicitText.GetString();
				}
				return instance;
			}
		}
		#endregion
		#region CertificateReference
		public class CertificateReference
		{
			private DigestAlgorithm m_hashAlgorithm;
			private byte[] m_hashValue;
			private GeneralNames m_issuer;
			private Name m_issuerName;
			private BigInteger? m_serialNumber;

			/// <summary>
			/// Issuer and SerialNumber start null and stay null for references that identify a
			/// certificate by its hash alone.
			/// </summary>
			internal CertificateReference()
			{
				this.Issuer = null;
				this.SerialNumber = null;
			}

			public DigestAlgorithm HashAlgorithm
			{
				get { return m_hashAlgorithm; }
				internal set { m_hashAlgorithm = value; }
			}

			public byte[] HashValue
			{
				get { return m_hashValue; }
				internal set { m_hashValue = value; }
			}

			public GeneralNames Issuer
			{
				get { return m_issuer; }
				internal set { m_issuer = value; }
			}

			internal Name IssuerName
			{
				get { return m_issuerName; }
				set { m_issuerName = value; }
			}

			public BigInteger? SerialNumber
			{
				get { return m_serialNumber; }
				internal set { m_serialNumber = value; }
			}

			internal static CertificateReference GetInstance( Asn1Encodable obj )
			{
				return CertificateReference.GetInstance( OtherCertID.GetInstance( obj ) );
			}

			/// <summary>
			/// The hash algorithm and hash value are always filled. Serial number and issuer are
			/// filled only when the OtherCertID carries IssuerSerial. Neither factory sets
			/// IssuerName.
			/// </summary>
			internal static CertificateReference GetInstance( OtherCertID id )
			{
				var instance = new CertificateReference();
				instance.HashAlgorithm = DigestAlgorithm.GetInstanceByOid( id.OtherCertHash.HashAlgorithm.Algorithm.Id );
				instance.HashValue = id.OtherCertHash.GetHashValue();
				if( id.IssuerSerial != null )
				{
					instance.SerialNumber = id.IssuerSerial.Serial.ToNetBigInteger();
					instance.Issuer = GeneralNames.GetInstance( id.IssuerSerial.Issuer );
				}
				return instance;
			}
		}
		#endregion
		#region CertificateSelectorByIssuerAndSerialNumber
		public class CertificateSelectorByIssuerAndSerialNumber
		{
			private Name m_issuerName;
			private BigInteger m_serialNumber;

			public CertificateSelectorByIssuerAndSerialNumber( Name issuerName, BigInteger serialNumber )
			{
				m_issuerName = issuerName;
				m_serialNumber = serialNumber;
			}

			/// <summary>
			/// Each read wraps the private method in a new delegate bound to this selector, ready
			/// for methods such as List.Find.
			/// </summary>
			public Predicate<PKCertificate> Predicate
			{
				get { return predicate; }
			}

			private bool predicate( PKCertificate c )
			{
				// A null certificate never matches. The issuer is compared with IsEquivalent
				// rather than by reference, and the serial number by BigInteger value.
				return c != null && c.IssuerName.IsEquivalent( m_issuerName ) && c.SerialNumber == m_serialNumber;
			}
		}
		#endregion
		#region CertificateSelectorByKeyIdentifier
		public class CertificateSelectorByKeyIdentifier
		{
			private byte[] m_keyIdentifier;

			public CertificateSelectorByKeyIdentifier( byte[] keyIdentifier )
			{
				m_keyIdentifier = keyIdentifier;
			}

			public Predicate<PKCertificate> Predicate
			{
				get { return predicate; }
			}

			private bool predicate( PKCertificate c )
			{
				// A certificate without a subject key identifier never matches; otherwise its
				// bytes are compared with ByteArraySequenceEqual.
				return c != null && c.SubjectKeyIdentifier != null && c.SubjectKeyIdentifier.ByteArraySequenceEqual( m_keyIdentifier );
			}
		}
		#endregion
		#region CertificateSelectorBySubjectName
		public class CertificateSelectorBySubjectName
		{
			private Name m_subjectName;

			public CertificateSelectorBySubjectName( Name subjectName )
			{
				m_subjectName = subjectName;
			}

			public Predicate<PKCertificate> Predicate
			{
				get { return predicate; }
			}

			private bool predicate( PKCertificate c )
			{
				// Matches on subject name alone via IsEquivalent, so several certificates with the
				// same subject can all match.
				return c != null && c.SubjectName.IsEquivalent( m_subjectName );
			}
		}
		#endregion
		#region CertificateTypeQualifiedCertificateStatement
		public class CertificateTypeQualifiedCertificateStatement : QualifiedCertificateStatement
		{
			private readonly QualifiedCertificateType m_type;

			/// <summary>
			/// The base receives the compliance certificate-type statement OID, which identifies
			/// this kind of statement.
			/// </summary>
			public CertificateTypeQualifiedCertificateStatement( QualifiedCertificateType type )
				: base( Oids.QCStatementComplianceCertificateType )
			{
				m_type = type;
			}

			internal CertificateTypeQualifiedCertificateStatement( BC.Asn1.X509.Qualified.QCStatement statement )
				: this( new QualifiedCertificateType( getTypeId( statement ) ) )
			{
			}

			public QualifiedCertificateType Type
			{
				get { return m_type; }
			}

			protected override string GetStatementText()
			{
				return string.Format( "Certificate Type: {0}", this.Type );
			}

			/// <summary>
			/// Encodes the type as a one-element sequence, the same shape getTypeId reads, so
			/// decoding and re-encoding give the same structure.
			/// </summary>
			internal override Asn1Encodable GetStatementInfoAsn1Object()
			{
				return new DerSequence( new DerObjectIdentifier( this.Type.Id ) );
			}

			/// <summary>
			/// Reads only element 0 of the statement info sequence and ignores any further
			/// elements. If the statement info is not a sequence, or its first element is not an
			/// OID, the BouncyCastle GetInstance calls throw.
			/// </summary>
			private static string getTypeId( BC.Asn1.X509.Qualified.QCStatement statement )
			{
				var t = DerObjectIdentifier.GetInstance( Asn1Sequence.GetInstance( statement.StatementInfo )[0] );
				return t.Id;
			}

			/// <summary>
			/// Equality depends on Type alone, and GetHashCode uses the same value, so equal
			/// statements hash alike.
			/// </summary>
			public override bool Equals( object other )
			{
				var qc = other as CertificateTypeQualifiedCertificateStatement;
				return qc != null && this.Type.Equals( qc.Type );
			}

			public override int GetHashCode()
			{
				return this.Type.GetHashCode();
			}
		}
		#endregion
		#region CertificateValidationOptions
		/// <summary>
		/// Options for certificate validation.
		/// </summary>
		public class CertificateValidationOptions
		{
			private bool m_validateRevocationStatus;
			private bool m_validateIssuerSignature;
			private bool m_validateValidity;
			private bool m_validateRootTrust;
			private bool m_validateIssuer;
			private bool m_prioritizeOcsp;
			private ITrustArbitrator m_trustArbitrator;
			private DateTimeOffset? m_dateReference;
			private Stores.ValidationContext m_validationContext;
			private bool m_quickValidation;
			private Stores.ICertificateStore m_certificateStore;
			private IGracePeriodCatalog m_gracePeriodCatalog;
			private FailureLevelDictionary m_validationLevels;

			/// <summary>
			/// Initializes a new instance of the <see cref="CertificateValidationOptions"/> class.
			/// </summary>
			/// <param name="trustArbitrator">The trust arbitrator used in the validation.</param>
			public CertificateValidationOptions( ITrustArbitrator trustArbitrator )
			{
				// Defaults: every Validate flag is true, quick validation is off, the static grace
				// period is zero, and revocation data issued before the grace period is ignored.
				this.TrustArbitrator = trustArbitrator;
				this.SetStaticGracePeriod( TimeSpan.Zero );
				// The field is set directly because the QuickValidation setter writes into
				// ValidationLevels, which stays null until the dictionary is created below.
				m_quickValidation = false;
				this.ValidateRevocationStatus = true;
				this.ValidateIssuerSignature = true;
				this.ValidateValidity = true;
				this.ValidateRootTrust = true;
				this.ValidateIssuer = true;
				this.ValidationLevels = new FailureLevelDictionary();
				this.ValidationLevels[ValidationItemTypes.RevocationDataIssuedBeforeGracePeriod] = ValidationFailureLevels.Ignore;
			}

			/// <summary>
			/// The arbitrator, context, store and grace period catalog are shared with the source
			/// by reference. ValidationLevels gets a new dictionary instance built from the
			/// source's.
			/// </summary>
			internal CertificateValidationOptions( CertificateValidationOptions opts )
			{
				this.ValidateRevocationStatus = opts.ValidateRevocationStatus;
				this.ValidateIssuerSignature = opts.ValidateIssuerSignature;
				this.ValidateValidity = opts.ValidateValidity;
				this.ValidateRootTrust = opts.ValidateRootTrust;
				this.ValidateIssuer = opts.ValidateIssuer;
				this.TrustArbitrator = opts.TrustArbitrator;
				this.DateReference = opts.DateReference;
				this.GracePeriodCatalog = opts.GracePeriodCatalog;
				m_quickValidation = opts.m_quickValidation;
				this.ValidationContext = opts.ValidationContext;
				this.CertificateStore = opts.CertificateStore;
				this.ValidationLevels = new FailureLevelDictionary( opts.ValidationLevels );
				this.PrioritizeOcsp = opts.PrioritizeOcsp;
				// When the source is in quick mode, the setter runs again and forces the
				// revocation-unknown level in the copied dictionary to Ignore. Otherwise the
				// copied level is kept.
				if( opts.m_quickValidation )
					this.QuickValidation = opts.m_quickValidation;
			}

			/// <summary>
			/// Gets or sets whether to validate the revocation status of the certificate (default is true).
			/// </summary>
			public bool ValidateRevocationStatus
			{
				get { return m_validateRevocationStatus; }
				set { m_validateRevocationStatus = value; }
			}

			/// <summary>
			/// Gets or sets whether to validate the signature of the issuer of the certificate (default is true).
			/// </summary>
			public bool ValidateIssuerSignature
			{
				get { return m_validateIssuerSignature; }
				set { m_validateIssuerSignature = value; }
			}

			/// <summary>
			/// Gets or sets whether to validate the temporality of the certificate (default is true).
			/// </summary>
			public bool ValidateValidity
			{
				get { return m_validateValidity; }
				set { m_validateValidity = value; }
			}

			/// <summary>
			/// Gets or sets whether to validate if any of the certificates in the certification chain is a trust anchor (default is true).
			/// </summary>
			public bool ValidateRootTrust
			{
				get { return m_validateRootTrust; }
				set { m_validateRootTrust = value; }
			}

			/// <summary>
			/// Gets or sets whether to validate the issuer of the certificate (default is true).
			/// </summary>
			public bool ValidateIssuer
			{
				get { return m_validateIssuer; }
				set { m_validateIssuer = value; }
			}

			/// <summary>
			/// Gets or sets whether the OCSP results should take precedence when merging the certificates found in both CRLs and OCSP.
			/// </summary>
			public bool PrioritizeOcsp
			{
				get { return m_prioritizeOcsp; }
				set { m_prioritizeOcsp = value; }
			}

			/// <summary>
			/// Gets or sets the trust arbitrator that will determine if any root certificate is to be considered trusted.
			/// </summary>
			public ITrustArbitrator TrustArbitrator
			{
				get { return m_trustArbitrator; }
				set { m_trustArbitrator = value; }
			}

			/// <summary>
			/// Gets or sets the reference date used in the validation (null = now).
			/// </summary>
			public DateTimeOffset? DateReference
			{
				get { return m_dateReference; }
				set { m_dateReference = value; }
			}

			public Stores.ValidationContext ValidationContext
			{
				get { return m_validationContext; }
				set { m_validationContext = value; }
			}

			/// <summary>
			/// Gets or sets whether an unknown revocation status of a certificate is ignored (default is false).
			/// </summary>
			public bool QuickValidation
			{
				get { return m_quickValidation; }
				// Setting this flag also rewrites the revocation-unknown failure level: true gives
				// Ignore and false gives Error, replacing any level set earlier through
				// SetFailureLevel.
				set
				{
					m_quickValidation = value;
					this.SetFailureLevel( ValidationItemTypes.CertificateRevocationStatusUnknown, value ? ValidationFailureLevels.Ignore : ValidationFailureLevels.Error );
				}
			}

			/// <summary>
			/// Gets or sets the optional CertificateStore containing the certificates to be used in the validation.
			/// </summary>
			public Stores.ICertificateStore CertificateStore
			{
				get { return m_certificateStore; }
				set { m_certificateStore = value; }
			}

			/// <summary>
			/// Gets or sets the grace period catalog.
			/// </summary>
			internal IGracePeriodCatalog GracePeriodCatalog
			{
				get { return m_gracePeriodCatalog; }
				set { m_gracePeriodCatalog = value; }
			}

			internal FailureLevelDictionary ValidationLevels
			{
				get { return m_validationLevels; }
				set { m_validationLevels = value; }
			}

			public void SetFailureLevel( ValidationItemTypes failureType, ValidationFailureLevels level )
			{
				// Writes into this object's own dictionary; a later QuickValidation assignment
				// overwrites the revocation-unknown entry again.
				this.ValidationLevels[failureType] = level;
			}

			public ValidationFailureLevels GetFailureLevel( ValidationItemTypes failureType )
			{
				return this.ValidationLevels[failureType];
			}

			/// <summary>
			/// Replaces the current catalog, whatever its kind, with a StaticGracePeriodCatalog
			/// built from the given span; the public constructor calls this with zero.
			/// </summary>
			public void SetStaticGracePeriod( TimeSpan gracePeriod )
			{
				this.GracePeriodCatalog = new StaticGracePeriodCatalog( gracePeriod );
			}
		}
		#endregion
	}
}
namespace Melsano
{
	namespace Pki
	{
		namespace Certificates
		{
			namespace Attributes
			{
				#region AccessIdentityAttribute
				public class AccessIdentityAttribute
				{
					// Service GeneralName
					private GeneralName m_service;

					// Ident GeneralName
					private GeneralName m_identity;

					/// <summary>
					/// Parses the DER bytes as SvceAuthInfo and keeps only the service and the
					/// identity; an authInfo element, if present, is not exposed. Any failure other
					/// than a FormatException is wrapped in a FormatException, so callers handle a
					/// single exception type.
					/// </summary>
					private AccessIdentityAttribute( byte[] rawAttribute )
					{
						try
						{
							var authInfo = SvceAuthInfo.GetInstance( Asn1Object.FromByteArray( rawAttribute ) );
							this.Service = GeneralName.GetInstance( authInfo.Service );
							this.Identity = GeneralName.GetInstance( authInfo.Ident );
						}
						catch( Exception ex ) when( !( ex is FormatException ) )
						{
							throw new FormatException( Strings.Attributes.AttributeParseError, ex );
						}
					}

					public GeneralName Service
					{
						get { return m_service; }
						private set { m_service = value; }
					}

					public GeneralName Identity
					{
						get { return m_identity; }
						private set { m_identity = value; }
					}

					public static AccessIdentityAttribute Decode( byte[] rawAttribute )
					{
						return new AccessIdentityAttribute( rawAttribute );
					}
				}
				#endregion
				#region AuthenticationInfoAttribute
				public class AuthenticationInfoAttribute
				{
					// Service GeneralName
					private GeneralName m_service;

					// Ident GeneralName
					private GeneralName m_identity;

					// AuthInfo OCTET STRING OPTIONAL
					private byte[] m_authInfo;

					/// <summary>
					/// Parses the same way as AccessIdentityAttribute but also keeps the optional
					/// authInfo octets. AuthInfo stays null when that element is absent.
					/// </summary>
					private AuthenticationInfoAttribute( byte[] rawAttribute )
					{
						try
						{
							var authInfo = SvceAuthInfo.GetInstance( Asn1Object.FromByteArray( rawAttribute ) );
							this.Service = GeneralName.GetInstance( authInfo.Service );
							this.Identity = GeneralName.GetInstance( authInfo.Ident );
							if( authInfo.AuthInfo != null )
								this.AuthInfo = authInfo.AuthInfo.GetOctets();
						}
						catch( Exception ex ) when( !( ex is FormatException ) )
						{
							throw new FormatException( Strings.Attributes.AttributeParseError, ex );
						}
					}

					public GeneralName Service
					{
						get { return m_service; }
						private set { m_service = value; }
					}

					public GeneralName Identity
					{
						get { return m_identity; }
						private set { m_identity = value; }
					}

					public byte[] AuthInfo
					{
						get { return m_authInfo; }
						private set { m_authInfo = value; }
					}

					public static AuthenticationInfoAttribute Decode( byte[] rawAttribute )
					{
						return new AuthenticationInfoAttribute( rawAttribute );
					}
				}
				#endregion
				#region RoleAttribute
				public class RoleAttribute
				{
					private GeneralNames m_roleAuthority;

					// RoleName GeneralName
					private GeneralName m_roleName;

					/// <summary>
					/// Unlike the SvceAuthInfo-based attributes, parse errors here are not wrapped
					/// and reach the caller as thrown. Both properties stay null when the role
					/// syntax omits them.
					/// </summary>
					private RoleAttribute( byte[] rawAttribute )
					{
						var roleAttr = BC.Asn1.X509.RoleSyntax.GetInstance( Asn1Object.FromByteArray( rawAttribute ) );
						// RoleAuthority GeneralNames OPTIONAL
						if( roleAttr.RoleAuthority != null )
						{
							this.RoleAuthority = GeneralNames.GetInstance( roleAttr.RoleAuthority );
						}
						if( roleAttr.RoleName != null )
						{
							this.RoleName = GeneralName.GetInstance( roleAttr.RoleName );
						}
					}

					public GeneralNames RoleAuthority
					{
						get { return m_roleAuthority; }
						private set { m_roleAuthority = value; }
					}

					public GeneralName RoleName
					{
						get { return m_roleName; }
						private set { m_roleName = value; }
					}

					public static RoleAttribute Decode( byte[] rawAttribute )
					{
						return new RoleAttribute( rawAttribute );
					}
				}
				#endregion
				#region SvceAuthInfo
				internal class SvceAuthInfo : BC.Asn1.Asn1Encodable
				{
					private BC.Asn1.X509.GeneralName m_service;
					private BC.Asn1.X509.GeneralName m_ident;
					private BC.Asn1.Asn1OctetString m_authInfo;

					/// <summary>
					/// Service and ident are required and throw on null. AuthInfo may be null, in
					/// which case encoding leaves it out.
					/// </summary>
					public SvceAuthInfo( BC.Asn1.X509.GeneralName service, BC.Asn1.X509.GeneralName ident, BC.Asn1.Asn1OctetString authInfo = null )
					{
						this.Service = service ?? throw new ArgumentNullException( Strings.Attributes.ServiceNull );
						this.Ident = ident ?? throw new ArgumentNullException( Strings.Attributes.IdentNull );
						this.AuthInfo = authInfo;
					}

					/// <summary>
					/// Accepts two or three elements in the order service, ident, optional
					/// authInfo. Any other count throws, for example a four-element sequence.
					/// </summary>
					public SvceAuthInfo( BC.Asn1.Asn1Sequence seq )
					{
						if( seq.Count < 2 || seq.Count > 3 )
							throw new ArgumentException( $"Expecting 2-3 parameters in sequence. Found: {seq.Count}" );

						this.Service = BC.Asn1.X509.GeneralName.GetInstance( seq[0] );
						this.Ident = BC.Asn1.X509.GeneralName.GetInstance( seq[1] );
						// The third element is read only when present, so AuthInfo stays null for
						// a two-element sequence.
						if( seq.Count == 3 )
						{
							this.AuthInfo = BC.Asn1.Asn1OctetString.GetInstance( seq[2] );
						}
                    }

					public BC.Asn1.X509.GeneralName Service
					{
						get { return m_service; }
						private set { m_service = value; }
					}

					public BC.Asn1.X509.GeneralName Ident
					{
						get { return m_ident; }
						private set { m_ident = value; }
					}

					public BC.Asn1.Asn1OctetString AuthInfo
					{
						get { return m_authInfo; }
						private set { m_authInfo = value; }
					}

					/// <summary>
					/// Null returns null and an existing instance is returned unchanged. Only a
					/// sequence is parsed; any other type throws.
					/// </summary>
					public static SvceAuthInfo GetInstance( object obj )
					{
						if( obj == null || obj is SvceAuthInfo )
						{
							return (SvceAuthInfo)obj;
						}
						else if( obj is BC.Asn1.Asn1Sequence )
						{
							return new SvceAuthInfo( (BC.Asn1.Asn1Sequence)obj );
						}

						throw new ArgumentException( "Unknown object in factory: " + obj.GetType().Name, "obj" );
					}

					/// <summary>
					/// Writes the elements in the order the sequence constructor reads them and
					/// omits AuthInfo when it is null, so the output parses back into the same
					/// fields.
					/// </summary>
					public override BC.Asn1.Asn1Object ToAsn1Object()
					{
						var v = new BC.Asn1.Asn1EncodableVector();
						v.Add( Service );
						v.Add( Ident );
						if( AuthInfo != null )
						{
							v.Add( AuthInfo );
						}

						return new BC.Asn1.DerSequence( v );
					}
				}
				#endregion
			}
		}
	}
}
