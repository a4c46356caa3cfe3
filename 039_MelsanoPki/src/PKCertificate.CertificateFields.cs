
/*
 * Private factories that each build a new fields object wrapping this same certificate, plus
 * helpers that return the display names of the subject and issuer names.
 */
namespace Melsano.Pki {
	public partial class PKCertificate : Certificate {

		private ItalyCertificateFields createItalyCertificateFields() => new ItalyCertificateFields(this);

		private ArgentinaCertificateFields createArgentinaCertificateFields() => new ArgentinaCertificateFields(this);

		private IcpBrasilCertificateFields createBrazilCertificateFields() => new IcpBrasilCertificateFields(this);

		private EcuadorCertificateFields createEcuadorCertificateFields() => new EcuadorCertificateFields(this);

		private PeruCertificateFields createPeruCertificateFields() => new PeruCertificateFields(this);

		private ParaguayCertificateFields createParaguayCertificateFields() => new ParaguayCertificateFields(this);

		/// <summary>
		/// Reads DisplayName from SubjectName on every call, with no caching here.
		/// </summary>
		private string getSubjectDisplayName() => this.SubjectName.DisplayName;

		private string getIssuerDisplayName() => this.IssuerName.DisplayName;
	}
}
