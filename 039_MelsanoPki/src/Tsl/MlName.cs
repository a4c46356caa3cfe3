using System.Xml;

namespace Melsano.Pki.Tsl
{
	/// <summary>
	/// A multilingual name of a TSL (a Name element with its xml:lang).
	/// </summary>
	internal class MlName {

		public string Language { get; private set; }

		public string Value { get; private set; }

		public MlName(XmlNode node) {
			Value = node.InnerText;
			Language = (node.Attributes?["xml:lang"])?.Value;
		}

		public override string ToString() {
			return Value;
		}
	}

	/// <summary>
	/// A multilingual URI of a TSL (a URI element with its xml:lang).
	/// </summary>
	internal class MlUri {

		public string Language { get; private set; }

		public string Value { get; private set; }

		public MlUri(XmlNode node) {
			Value = node.InnerText;
			Language = (node.Attributes?["xml:lang"])?.Value;
		}

		public override string ToString() {
			return Value;
		}
	}
}
