/*
 * A node's local name and namespace, both plain settable strings.
 */
namespace Melsano.WebPki.CommonApi
{
    public class XmlNodeNameModel
    {
        public string LocalName { get; set; }
        public string Namespace { get; set; }
    }
}
