/*
 * Maps the result of a send: a status flag, the msg and error texts, and a data list.
 */
using System.Xml.Serialization;

namespace Melsano.AmpliaRegNg.Site.Services.Alladex.Response
{
    public class SendSMSResult
    {
        [XmlElement(ElementName = "status")]
        public bool Status { get; set; }
        [XmlElement(ElementName = "msg")]
        public string Message { get; set; }
        [XmlElement(ElementName = "error")]
        public string Error { get; set; }
        /// <summary>
        /// The data element holds repeated child elements named string, and each one becomes one
        /// array entry.
        /// </summary>
        [XmlArray(ElementName = "data")]
        [XmlArrayItem(ElementName = "string")]
        public string[] Data { get; set; }
    }
}
