/*
 * Supplies the "xadesv141" prefix and the XAdES v1.4.1 namespace, so XmlName builds Name as
 * "xadesv141:" plus the local name.
 */
namespace Melsano.Pki.Xml
{
    internal class XadesV141Name : XmlName
    {
        public XadesV141Name(string localName)
            : base(localName)
        {
        }

        public override string Prefix
        {
            get { return XmlNames.Prefix.XadesV141; }
        }

        public override string Namespace
        {
            get { return "http://uri.etsi.org/01903/v1.4.1#"; }
        }
    }
}
