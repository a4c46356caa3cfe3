/*
 * Adds nothing to SignatureInfo, and its constructor only calls the base.
 */
using Melsano.Pki;
using Melsano.Pki.Xml;

namespace Melsano.WebPki.CommonApi
{
    public class XmlSignatureInfo : SignatureInfo
    {

        public XmlSignatureInfo() : base()
        {
        }

    }
}
