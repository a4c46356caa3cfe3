/*
 * Models the SOAP Body of the SMS reply, which wraps a single SendSMSResponse element.
 */
using System.Xml.Serialization;

namespace Melsano.AmpliaRegNg.Site.Services.Alladex.Response
{
    public class Body
    {
        [XmlElement(ElementName = "SendSMSResponse", Namespace = "http://tempuri.org/")]
        public SendSMSResponse SendSMSResponse { get; set; }
    }
}
