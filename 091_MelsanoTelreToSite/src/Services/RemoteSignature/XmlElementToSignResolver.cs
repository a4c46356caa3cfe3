using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Signature;
using Melsano.TelreTo.Api.XmlSignature;
using Melsano.TelreTo.Site.Classes;
using System.Xml;
using System.Xml.XPath;

namespace Melsano.TelreTo.Site.Services.RemoteSignature;

/// <summary>Resolves the element to sign, whether it is set as an id or as an XPath. Used for Xml and
/// Xades signatures.</summary>
public static class XmlElementToSignResolver
{
	/// <summary>
	/// Checked in this order, so when an element carries several spellings, "id" wins over "Id",
	/// "ID" and "iD".
	/// </summary>
	private static readonly string[] idAttributeNames = { "id", "Id", "ID", "iD" };

	/// <summary>
	/// Prefixes usable in every XPath without the caller declaring them; a caller namespace reusing
	/// one of these prefixes replaces its URI.
	/// </summary>
	private static readonly (string Prefix, string Uri)[] defaultNamespaces =
	{
		("ds", "http://www.w3.org/2000/09/xmldsig#"),
		("nfe", "http://www.portalfiscal.inf.br/nfe"),
		("xades", "http://uri.etsi.org/01903/v1.3.2#"),
		("xades141", "http://uri.etsi.org/01903/v1.4.1#"),
	};

	/// <summary>If applicable, performs the XPath resolution and replaces the ElementToSignId with the
	/// resulting id. Also clears the ElementToSignXPath (body of the XPath request) from the model. This way we only store essential data for future use.</summary>
	public static void ResolveInPlace(XmlSignatureOptions options, byte[] xmlBytes)
	{
		// Only CustomXPath requests carry an XPath to resolve; other types keep their options
		// untouched.
		if (options.Type != XmlSignatureTypes.CustomXPath)
		{
			return;
		}

		options.ElementToSignId = Resolve(xmlBytes, options);
		// Cleared only after Resolve returns, so a failed resolution leaves the request's XPath in
		// place.
		options.ElementToSignXPath = null;
	}

	/// <summary>Resolves the element to sign. Returns the id to sign. Throws an
	/// <see cref="ApiException"/> if the request can't be resolved.</summary>
	public static string Resolve(byte[] xmlBytes, XmlSignatureOptions options)
	{
		var hasId = !String.IsNullOrEmpty(options.ElementToSignId);
		var xpath = options.ElementToSignXPath?.XPath;
		var hasXPath = !String.IsNullOrEmpty(xpath);

		// Rejects both the case where neither is set and the case where both are; an XPath with a
		// blank expression counts as not set.
		if (hasId == hasXPath)
		{
			throw new ApiException(ErrorCodesV2.InvalidRequest, "Exactly one of ElementToSignId or ElementToSignXPath must be set");
		}

		if (hasId)
		{
			return options.ElementToSignId;
		}

		// Whitespace is preserved so the loaded document matches the bytes that will later be
		// signed.
		var document = new XmlDocument { PreserveWhitespace = true };

		XadesSignatureService.LoadXmlDocument(() =>
		{
			using var stream = new MemoryStream(xmlBytes);
			document.Load(stream);
		});

		var nsMgr = new XmlNamespaceManager(document.NameTable);

		foreach (var (prefix, uri) in defaultNamespaces)
		{
			nsMgr.AddNamespace(prefix, uri);
		}

		// Caller namespaces are added after the defaults, so a caller prefix can override a
		// default one.
		foreach (var ns in options.ElementToSignXPath.Namespaces ?? new List<NamespaceModel>())
		{
			if (String.IsNullOrEmpty(ns.Prefix) || String.IsNullOrEmpty(ns.Uri))
			{
				throw new ApiException(ErrorCodesV2.ElementToSignInvalidXPath,
					$"A namespace for the element to sign's XPath has an empty prefix or URI: prefix '{ns.Prefix}'");
			}

			try
			{
				nsMgr.AddNamespace(ns.Prefix, ns.Uri);
			}
			catch (ArgumentException ex)
			{
				// AddNamespace rejects reserved prefixes such as xml and xmlns, which is surfaced
				// here as an invalid XPath rather than a server error.
				throw new ApiException(ErrorCodesV2.ElementToSignInvalidXPath,
					$"The namespace prefix '{ns.Prefix}' for the element to sign's XPath is invalid: {ex.Message}", ex);
			}
		}

		XmlNodeList nodes;
		try
		{
			nodes = document.SelectNodes(xpath, nsMgr);
		}
		catch (XPathException ex)
		{
			throw new ApiException(ErrorCodesV2.ElementToSignInvalidXPath,
				$"The XPath expression for the element to sign is invalid: {xpath} ({ex.Message})", ex);
		}

		// Attributes, text and other non-element matches are dropped, so an XPath selecting only
		// those counts as matching nothing.
		var nodeList = nodes?.Cast<XmlNode>().OfType<XmlElement>().ToList() ?? new List<XmlElement>();

		if (nodeList.Count == 0)
		{
			throw new ApiException(ErrorCodesV2.ElementToSignInvalidXPath,
				$"No element was found matching the XPath expression for the element to sign: {xpath}");
		}

		if (nodeList.Count > 1)
		{
			throw new ApiException(ErrorCodesV2.ElementToSignInvalidXPath,
				$"More than one element was found matching the XPath expression for the element to sign: {xpath}");
		}

		var element = nodeList[0];
		// An attribute present with an empty value still counts as found, and its empty value is
		// returned.
		var idAttributeName = idAttributeNames.FirstOrDefault(element.HasAttribute);

		if (idAttributeName is null)
		{
			throw new ApiException(ErrorCodesV2.ElementToSignInvalidXPath,
				$"The element found by the XPath expression for the element to sign has no id attribute: {xpath}");
		}

		return element.GetAttribute(idAttributeName);
	}
}
