namespace Melsano.Pki
{
	internal partial class EcuadorAnfHighAssuranceCAFields
	{
		public string CedulaDeIdentidad => getCedulaDeIdentidad();

		public CertificateTypes CertificateType => getCertificateType();

		public string Extension6String => getExtension6String();

		public string Extension9String => getExtension9String();

		public string Extension7String => getExtension7String();

		public string Extension5String => getExtension5String();

		// Which of the issuer's extensions 1.3.6.1.4.1.39963.2.2.5/6/7/9 holds the names, city and
		// country is not known from the code, so these give null and EcuadorCertificateFields
		// takes the values of the other issuers.
		public string Nombres => null;

		public string Apellidos => null;

		public string Ciudad => null;

		public string Pais => null;
	}
}
