/*
 * Carries the QcRetentionPeriod statement as a year count, taken either from the caller or from a
 * decoded QCStatement's INTEGER, and written back as a DER INTEGER or shown as text.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509.Qualified;

namespace Melsano.Pki {
	/// <summary>
	/// QcRetentionPeriod (ETSI EN 319 412-5): the years the certificate's registration information
	/// is kept after it expires.
	/// </summary>
	public class RetentionPeriodQualifiedCertificateStatement : QualifiedCertificateStatement {

		public RetentionPeriodQualifiedCertificateStatement(int years) : base(Oids.QCStatementRetentionPeriod) {
			Years = years;
		}

		/// <summary>
		/// IntValueExact throws when the INTEGER does not fit an int, instead of truncating it.
		/// </summary>
		internal RetentionPeriodQualifiedCertificateStatement(QCStatement statement) : this(DerInteger.GetInstance(statement.StatementInfo).IntValueExact) {
		}

		public int Years { get; private set; }

		internal override Asn1Encodable GetStatementInfoAsn1Object() {
			// A value read by the internal constructor encodes back to the same INTEGER.
			return new DerInteger(Years);
		}

		protected override string GetStatementText() {
			return string.Format("Retention period: {0} years", Years);
		}
	}
}
