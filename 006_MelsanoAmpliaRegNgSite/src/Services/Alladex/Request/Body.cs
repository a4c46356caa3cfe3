/*
 * Models the SOAP Body of the outgoing SMS request, which carries a single SendSMS element.
 */
using System.Xml.Serialization;

namespace Melsano.AmpliaRegNg.Site.Services.Alladex.Request
{
    public class Body
    {
        [XmlElement(ElementName = "SendSMS", Namespace = "http://tempuri.org/")]
        public SendSMS SendSMS { get; set; }
    }
}
