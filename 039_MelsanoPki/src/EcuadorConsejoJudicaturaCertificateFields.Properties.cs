/*
 * Read-only identity fields of one issuer's Ecuadorian certificates; each property calls its
 * getter on every read, caching nothing here.
 */
namespace Melsano.Pki
{
	internal partial class EcuadorConsejoJudicaturaCertificateFields
	{
		public string CedulaDeIdentidad => getCedulaDeIdentidad();

		public string Apellidos => getApellidos();

		public CertificateTypes CertificateType => getCertificateType();

		public string Nombres => getNombres();

		public string Ciudad => getCiudad();

		public string Pais => getPais();
	}
}
