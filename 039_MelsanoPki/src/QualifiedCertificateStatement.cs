using System.Collections.Generic;
using System.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509.Qualified;

namespace Melsano.Pki {
	/// <summary>
	/// A statement of the qualified certificate statements extension (RFC 3739). Statements of a
	/// type this library does not know keep their statement info as it was encoded.
	/// </summary>
	public class QualifiedCertificateStatement {

		private readonly Asn1Encodable statementInfo;

		protected QualifiedCertificateStatement(string oid) {
			Oid = oid;
		}

		/// <summary>
		/// QcCompliance: the certificate is an EU qualified certificate.
		/// </summary>
		public static readonly QualifiedCertificateStatement Compliance = new QualifiedCertificateStatement(Oids.QCStatementCompliance);

		/// <summary>
		/// QcSSCD: the private key is held in a qualified signature/seal creation device.
		/// </summary>
		public static readonly QualifiedCertificateStatement QualifiedDevice = new QualifiedCertificateStatement(Oids.QCStatementQualifiedDevice);

		private QualifiedCertificateStatement(QCStatement statement) {
			Oid = statement.StatementId.Id;
			statementInfo = statement.StatementInfo;
		}

		/// <summary>
		/// The statement identifier.
		/// </summary>
		public string Oid { get; private set; }

		internal static QualifiedCertificateStatement GetInstance(QCStatement statement) {
			var oid = statement.StatementId.Id;
			if (oid == Oids.QCStatementComplianceCertificateType) {
				return new CertificateTypeQualifiedCertificateStatement(statement);
			}
			if (oid == Oids.QCStatementLegislationCountries) {
				return new LegislationCountriesQualifiedCertificateStatement(statement);
			}
			if (oid == Oids.QCStatementRetentionPeriod) {
				return new RetentionPeriodQualifiedCertificateStatement(statement);
			}
			return new QualifiedCertificateStatement(statement);
		}

		internal virtual Asn1Encodable GetStatementInfoAsn1Object() {
			return statementInfo;
		}

		internal Asn1Encodable GetAsn1Object() {
			var info = GetStatementInfoAsn1Object();
			return info == null ? new QCStatement(new DerObjectIdentifier(Oid)) : new QCStatement(new DerObjectIdentifier(Oid), info);
		}

		protected virtual string GetStatementText() {
			return Oid;
		}

		public override string ToString() {
			return GetStatementText();
		}
	}

	/// <summary>
	/// The type of a qualified certificate (QcType of ETSI EN 319 412-5), given by its OID.
	/// </summary>
	public class QualifiedCertificateType {

		public static readonly QualifiedCertificateType ElectronicSignature = new QualifiedCertificateType("0.4.0.1862.1.6.1");
		public static readonly QualifiedCertificateType ElectronicSeal = new QualifiedCertificateType("0.4.0.1862.1.6.2");
		public static readonly QualifiedCertificateType WebSiteAuthentication = new QualifiedCertificateType("0.4.0.1862.1.6.3");
		/// <summary>
		/// Name of WebSiteAuthentication in other versions of the library.
		/// </summary>
		public static readonly QualifiedCertificateType WebsiteAuthentication = WebSiteAuthentication;

		public QualifiedCertificateType(string id) {
			Id = id;
		}

		public string Id { get; private set; }

		public override bool Equals(object obj) {
			var other = obj as QualifiedCertificateType;
			return other != null && other.Id == Id;
		}

		public override int GetHashCode() {
			return Id == null ? 0 : Id.GetHashCode();
		}

		public override string ToString() {
			return Id;
		}
	}

	/// <summary>
	/// The qualified certificate statements extension of a certificate.
	/// </summary>
	public class QualifiedCertificateStatementsExtension {

		internal QualifiedCertificateStatementsExtension(List<QualifiedCertificateStatement> statements, bool isCritical) {
			Statements = statements;
			IsCritical = isCritical;
		}

		public List<QualifiedCertificateStatement> Statements { get; private set; }

		public bool IsCritical { get; private set; }

		public bool HasComplianceStatement => Statements.Any(s => s.Oid == Oids.QCStatementCompliance);

		public bool HasQualifiedDeviceStatement => Statements.Any(s => s.Oid == Oids.QCStatementQualifiedDevice);

		/// <summary>
		/// The QcType, or null. A known type is the library's instance, so it compares with == to
		/// QualifiedCertificateType.ElectronicSignature and the like.
		/// </summary>
		public QualifiedCertificateType CertificateType {
			get {
				var type = Statements.OfType<CertificateTypeQualifiedCertificateStatement>().FirstOrDefault()?.Type;
				return new[] { QualifiedCertificateType.ElectronicSignature, QualifiedCertificateType.ElectronicSeal, QualifiedCertificateType.WebSiteAuthentication }.FirstOrDefault(t => t.Equals(type)) ?? type;
			}
		}

		/// <summary>
		/// The QcRetentionPeriod in years, or null.
		/// </summary>
		public int? RetentionPeriodYears => Statements.OfType<RetentionPeriodQualifiedCertificateStatement>().FirstOrDefault()?.Years;

		/// <summary>
		/// The QcCClegislation country codes, or null.
		/// </summary>
		public List<string> LegislationCountries => Statements.OfType<LegislationCountriesQualifiedCertificateStatement>().FirstOrDefault()?.CountryCodes;
	}
}
