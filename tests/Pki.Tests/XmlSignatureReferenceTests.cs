/*
 * Checks two parts of what XML signatures digest. ExtendedSignedXml finds the XAdES
 * SignedProperties element by its Id. The default XPath transform keeps the document's content but
 * drops the ds:Signature element and everything inside it.
 */
using System.Xml;
using Melsano.Pki;
using Melsano.Pki.Xml;

namespace Pki.Tests;

/// <summary>
/// What the XML signer and verifier digest: the XAdES SignedProperties and the default enveloped filter.
/// </summary>
public class XmlSignatureReferenceTests
{
    [Fact]
    public void SignedPropertiesAreFoundOnceById()
    {
        var doc = new XmlDocument();
        doc.LoadXml("<r><xades:QualifyingProperties xmlns:xades='http://uri.etsi.org/01903/v1.3.2#'><xades:SignedProperties Id='sp'/></xades:QualifyingProperties></r>");
        // The Id sits on an element nested inside QualifyingProperties in the XAdES namespace, and
        // GetIdElement must return that element.
        Assert.Equal("SignedProperties", new ExtendedSignedXml(doc).GetIdElement(doc, "sp")?.LocalName);
    }

    [Fact]
    public void DefaultXPathFilterLeavesTheSignatureOut()
    {
        var doc = new XmlDocument();
        doc.LoadXml("<a><b/><ds:Signature xmlns:ds='http://www.w3.org/2000/09/xmldsig#'><c/></ds:Signature></a>");
        var transform = XmlTransformation.CreateXPathTransformation().GetTransform();
        transform.LoadInput(doc);
        // The transform's output is an XmlNodeList of the selected nodes; the child c inside the
        // signature must be left out along with Signature itself.
        var names = ((XmlNodeList)transform.GetOutput()).Cast<XmlNode>().Select(n => n.LocalName).ToList();
        Assert.Contains("b", names);
        Assert.DoesNotContain("Signature", names);
        Assert.DoesNotContain("c", names);
    }
}
