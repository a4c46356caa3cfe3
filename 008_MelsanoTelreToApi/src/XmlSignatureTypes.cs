namespace Melsano.TelreTo.Api
{
	/// <summary>
	/// Numbering starts at 1, so zero means no XML signature type.
	/// </summary>
	public enum XmlSignatureTypes
	{
		XmlElement = 1,
		FullXml = 2,
		OnlineResource = 3,
		DetachedResource = 4,

		// Names another version of the site gives the same types. A custom XPath request is an
		// element signature whose element is found by XPath (the site resolves it to an ID).
		ElementSignature = XmlElement,
		XmlElementSignature = XmlElement,
		CustomXPath = XmlElement,
		XmlDSig = FullXml,
		FullXmlSignature = FullXml,
	}
}
