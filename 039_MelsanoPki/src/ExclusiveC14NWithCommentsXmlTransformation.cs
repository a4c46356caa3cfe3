/*
 * Describes exclusive XML canonicalization that keeps comments. Name gives the algorithm
 * identifier, and GetTransform returns XmlDsigExcC14NTransform with includeComments set to true.
 */
using System.Security.Cryptography.Xml;

namespace Melsano.Pki
{
    internal class ExclusiveC14NWithCommentsXmlTransformation : XmlTransformation
    {
        public ExclusiveC14NWithCommentsXmlTransformation() : base()
        { }

        public override string Name
        {
            get { return "http://www.w3.org/2001/10/xml-exc-c14n#WithComments"; }
        }
        public override string Uri
        {
            get { return "http://www.w3.org/2000/09/xmldsig#enveloped-signature"; }
        }
        internal override Transform GetTransform()
        {
            return new XmlDsigExcC14NTransform(true);
        }
    }
}
