/*
 * Insert as first or last child, or as sibling before or after, a reference node.
 */
#pragma warning disable 1591

namespace Melsano.Pki.Xml {
	public enum XmlInsertionOptions {
		AppendChild = 1,
		PrependChild = 2,
		AppendSibling = 3,
		PrependSibling = 4
	}
}
