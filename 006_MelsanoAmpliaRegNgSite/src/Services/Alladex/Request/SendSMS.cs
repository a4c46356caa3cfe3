/*
 * Holds the three SendSMS parameters. The XML element names are origem, destino and msg, not the
 * C# property names.
 */
using System.Xml.Serialization;

namespace Melsano.AmpliaRegNg.Site.Services.Alladex.Request
{
    public class SendSMS
    {
        [XmlElement(ElementName = "origem")]
        public string Origin { get; set; }
        [XmlElement(ElementName = "destino")]
        public string Number { get; set; }
        [XmlElement(ElementName = "msg")]
        public string Message { get; set; }
    }
}
