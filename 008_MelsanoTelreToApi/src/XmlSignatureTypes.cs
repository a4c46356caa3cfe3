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
		DetachedResource = 4
	}
}
