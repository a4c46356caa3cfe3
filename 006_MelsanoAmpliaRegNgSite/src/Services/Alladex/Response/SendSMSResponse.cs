/*
 * Wraps the SendSMSResult element that sits inside the SOAP response body.
 */
using System.Xml.Serialization;

namespace Melsano.AmpliaRegNg.Site.Services.Alladex.Response
{
    public class SendSMSResponse
    {
        [XmlElement(ElementName = "SendSMSResult", Namespace = "http://tempuri.org/")]
        public SendSMSResult SendSMSResult { get; set; }
    }
}
