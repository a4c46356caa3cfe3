/*
 * Defines the root SOAP Envelope of the SMS reply, so the serializer can read a response document
 * into these typed classes.
 */
using System.Xml.Serialization;

namespace Melsano.AmpliaRegNg.Site.Services.Alladex.Response
{
    [XmlRoot(ElementName = "Envelope", Namespace = "http://schemas.xmlsoap.org/soap/envelope/")]
    public class Envelope
    {
        [XmlElement(ElementName = "Body", Namespace = "http://schemas.xmlsoap.org/soap/envelope/")]
        public Body Body { get; set; }
    }
}
