using Melsano.Pki;

namespace Melsano.WebPki.CommonApi {
	public class PkiEcuadorModel {
		public PkiEcuadorModel() { }

		/// <summary>
		/// Enum from Melsano.Pki; it decides which identity fields below apply.
		/// </summary>
		public EcuadorCertificateFields.CertificateTypes CertificateType { get; set; }

		public string CedulaDeIdentidad { get; set; }

		public string Pasaporte { get; set; }

		public string Rup { get; set; }

		public string Ruc { get; set; }

		public string Nombres { get; set; }

		public string Apellidos { get; set; }

		public string RazonSocial { get; set; }
	}
}
