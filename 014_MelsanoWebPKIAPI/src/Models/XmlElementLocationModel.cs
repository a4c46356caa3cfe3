/*
 * Locates an element by XPath, with an insertion option.
 */
using Melsano.Pki.Xml;

namespace Melsano.WebPKI.API.Models {
    public class XmlElementLocationModel {
        public string XPath { get; set; }
        public XmlInsertionOptions InsertionOption { get; set; }
    }
}
