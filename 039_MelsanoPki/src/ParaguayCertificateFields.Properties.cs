namespace Melsano.Pki
{
	public partial class ParaguayCertificateFields
	{
		public PersonCertificateTypes PersonCertificateType => getPersonType();

		public CertificateTypes CertificateType => getCertType();

		public string Responsable => getResponsable();

		public string RUC => getRuc();

		public string FirstDocumentId => getFirstDocumentId();

		public string SecondDocumentId => getSecondDocumentId();

		public string ThirdDocumentId => getThirdDocumentId();

		// The names other versions of the SDK give the three documents, in the same order (CI,
		// CIE, passport).
		public string CI => FirstDocumentId;

		public string CIE => SecondDocumentId;

		public string Pasaporte => ThirdDocumentId;
	}
}
