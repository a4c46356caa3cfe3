/*
 * Holds the settings of an XAdES signature on an XML document: the signature type, the element to
 * sign, where to insert the signature, and an XPath-transformation switch.
 */
using Melsano.Signer.Api;

namespace Melsano.Signer.Api.FlowActions
{
    /// <summary>
    /// How an XML document is signed (XAdES).
    /// </summary>
    public class XadesOptionsModel
    {
        public XadesSignatureTypes SignatureType { get; set; }
        /// <summary>
        /// The nullable identifier type pairs with the identifier string below it to select the
        /// element to sign.
        /// </summary>
        public XadesElementIdentifierTypes? ElementToSignIdentifierType { get; set; }
        public string ElementToSignIdentifier { get; set; }
        public XadesInsertionOptions? InsertionOption { get; set; }
        public bool DisableXPathTransformation { get; set; }
    }
}
