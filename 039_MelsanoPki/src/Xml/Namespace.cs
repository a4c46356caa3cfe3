/*
 * Pairs a prefix with a namespace URI for NamespaceManager. Both values can be changed, and
 * ToString joins them with a colon: prefix ds and URI urn:x give ds:urn:x.
 */
namespace Melsano.Pki.Xml {
	internal class Namespace {
		private string _uri;
		private string _prefix;

		public Namespace(string prefix, string uri) {
			Prefix = prefix;
			Uri = uri;
		}

		/// <summary>
		/// Get or set the namespace uri
		/// </summary>
		public string Uri {
			get { return _uri; }
			set { _uri = value; }
		}
		/// <summary>
		/// Get or set the prefix corresponding to
		/// an namespace
		/// </summary>
		public string Prefix {
			get { return _prefix; }
			set { _prefix = value; }
		}

		/// <summary>
		/// Returns the representation of a Namespace in
		/// the following format: "{Prefix}:{Uri}"
		/// </summary>
		public override string ToString() {
			return Prefix + ":" + Uri;
		}
	}
}
