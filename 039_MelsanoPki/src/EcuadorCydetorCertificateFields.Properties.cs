/*
 * Read-only personal, contact and company fields of one issuer's Ecuadorian certificates, each
 * property calling its getter on every read with nothing cached here.
 */
namespace Melsano.Pki
{
	internal partial class EcuadorCydetorCertificateFields
	{
		public string CedulaDeIdentidad => getCedulaDeIdentidad();

		public string Pasaporte => getPasaporte();

		public string Apellidos => getApellidos();

		public CertificateTypes CertificateType => getCertificateType();

		public string Telefono => getTelefono();

		public string TelefonoTrabajo => getTelefonoTrabajo();

		public string Cargo => getCargo();

		public string Direccion => getDireccion();

		public string Ciudad => getCiudad();

		public string Pais => getPais();

		public string Nombres => getNombres();

		/// <summary>
		/// RazonSocial, Ruc and Rup sit beside the personal fields, each from its own getter.
		/// </summary>
		public string RazonSocial => getRazonSocial();

		public string Ruc => getRuc();

		public string Rup => getRup();

		/// <summary>
		/// NombresCompletos has its own getter and is not joined here from Nombres and Apellidos.
		/// </summary>
		public string NombresCompletos => getNombresCompletos();
	}
}
