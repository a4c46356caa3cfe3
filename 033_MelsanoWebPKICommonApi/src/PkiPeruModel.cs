/*
 * Holds the Dni and Ruc strings as plain settable properties.
 */
namespace Melsano.WebPki.CommonApi {
	public class PkiPeruModel {
		public PkiPeruModel() { }

		public string Dni { get; set; }

		public string Ruc { get; set; }
	}
}
