/*
 * Pairs a prefix string with a URI string, neither validated.
 */
namespace Melsano.WebPki.CommonApi {
	public class NamespaceModel {
		public NamespaceModel() {}

        public string Prefix { get; set; }

        public string Uri { get; set; }
	}
}
