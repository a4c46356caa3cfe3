/*
 * Describes exclusive XML canonicalization without comments. Name gives the algorithm identifier,
 * and GetTransform returns XmlDsigExcC14NTransform with includeComments false, so comments are
 * dropped.
 */
using System.Security.Cryptography.Xml;

namespace Melsano.Pki
{
    internal class ExclusiveC14NXmlTransformation : XmlTransformation
    {
        public ExclusiveC14NXmlTransformation() : base()
        { }

        public override string Name
        {
            get { return "http://www.w3.org/2001/10/xml-exc-c14n#"; }
        }
        public override string Uri
        {
            get { return "http://www.w3.org/2000/09/xmldsig#enveloped-signature"; }
        }
        internal override Transform GetTransform()
        {
            return new XmlDsigExcC14NTransform(false);
        }
    }
}
