/*
 * Describes the XML-DSig enveloped-signature transform. Name gives its identifier, and
 * GetTransform supplies the .NET transform that removes the enclosing Signature element from the
 * data being digested.
 */
using System.Security.Cryptography.Xml;

namespace Melsano.Pki
{
    internal class EnvelopedSignatureXmlTransformation : XmlTransformation
    {
        public EnvelopedSignatureXmlTransformation() : base()
        { }

        public override string Name
        {
            get { return "http://www.w3.org/2000/09/xmldsig#enveloped-signature"; }
        }
        public override string Uri
        {
            get { return "http://www.w3.org/2000/09/xmldsig#enveloped-signature"; }
        }
        internal override Transform GetTransform()
        {
            return new XmlDsigEnvelopedSignatureTransform();
        }
    }
}
