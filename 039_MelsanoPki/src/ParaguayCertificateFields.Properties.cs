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
	}
}
