/*
 * Supplies the "ds" prefix and the XML-DSig namespace, so XmlName builds names such as
 * "ds:Signature" from a local name.
 */
namespace Melsano.Pki.Xml
{
    internal class XmlDSigName : XmlName
    {
        public XmlDSigName(string localName)
            : base(localName)
        {
        }

        public override string Prefix
        {
            get { return XmlNames.Prefix.XmlDSig; }
        }

        public override string Namespace
        {
            get { return "http://www.w3.org/2000/09/xmldsig#"; }
        }
    }
}
