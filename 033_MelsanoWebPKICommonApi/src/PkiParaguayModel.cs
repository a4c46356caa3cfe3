/*
 * Holds two certificate-type enums from ParaguayCertificateFields plus Ci, Cie, Pasaporte, Ruc and
 * Responsable strings.
 */
using Melsano.Pki;
namespace Melsano.WebPki.CommonApi {
	public class PkiParaguayModel {
		public PkiParaguayModel() { }

		/// <summary>
		/// Non-nullable enum, so an unset value is its zero member.
		/// </summary>
		public ParaguayCertificateFields.PersonCertificateTypes PersonCertificateType { get; set; }

		public ParaguayCertificateFields.CertificateTypes CertificateType { get; set; }

		public string Ci { get; set; }

		public string Cie { get; set; }

		public string Pasaporte { get; set; }

		public string Ruc { get; set; }

		public string Responsable { get; set; }
	}
}
