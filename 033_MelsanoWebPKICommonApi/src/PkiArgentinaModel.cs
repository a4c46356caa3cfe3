/*
 * Holds the Cuil and Cuit strings as plain, unvalidated properties.
 */
namespace Melsano.WebPki.CommonApi {
	public class PkiArgentinaModel {
		public PkiArgentinaModel() { }

		public string Cuil { get; set; }

		public string Cuit { get; set; }
	}
}
