/*
 * Pairs an XPath string with a list of NamespaceModel entries.
 */
using System.Collections.Generic;

namespace Melsano.TelreTo.Api.XmlSignature
{

	public class XmlXPathModel
	{
		public string XPath
		{
			get;
			set;
		}

		/// <summary>
		/// Starts null, because this class never creates the list.
		/// </summary>
		public List<NamespaceModel> Namespaces
		{
			get;
			set;
		}

	}
}
