/*
 * Pairs an element's qualified name with one attribute's qualified name.
 */
namespace Melsano.WebPki.CommonApi
{
    public class XmlIdAttributeModel
    {
        public XmlNodeNameModel Element { get; set; }
        public XmlNodeNameModel Attribute { get; set; }
    }
}
