/*
 * Collects prefix/URI pairs in insertion order for use in the XML signature. AddNamespace rejects
 * null values but not duplicates, and ToString joins each pair's prefix:uri form with single
 * spaces.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melsano.Pki.Xml {

	/// <summary>
	/// Manages the namespaces that will used in
	/// the xml signature by means of the 
	/// AddNamespace method.
	/// </summary>
	public class NamespaceManager {
		private readonly List<Namespace> _namespaces;

		public NamespaceManager() {
			this._namespaces = new List<Namespace>();
		}

		/// <summary>
		/// Lista of namespaces used in the xml signature.
		/// </summary>
		internal List<Namespace> Namespaces {
			get { return _namespaces; }
		}

		/// <summary>
		/// Verifies if the inserted parameters are not
		/// null, before adding in the namespaces list
		/// </summary>
		/// <param name="prefix"></param>
		/// <param name="uri"></param>
		public void AddNamespace(string prefix, string uri) {
			if (prefix == null || uri == null) throw new ArgumentNullException("Os parâmetros prefixo e uri não podem ser nulos.");

			// A prefix added twice is stored twice; nothing replaces the earlier entry.
			Namespaces.Add(new Namespace(prefix, uri));
		}

		/// <summary>
		/// Returns a representation of XmlDocument Namespaces in the
		/// following way: "{Namespaces[0]}" + " " + "{Namespaces[1]}" + ...
		/// </summary>
		/// <returns></returns>
		public override string ToString() {
			// With no namespaces this yields an empty string. The pairs (a, urn:x) and (b, urn:y)
			// give "a:urn:x b:urn:y".
			return string.Join(" ", Namespaces.Select(x => x.ToString()));
		}
	}
}
