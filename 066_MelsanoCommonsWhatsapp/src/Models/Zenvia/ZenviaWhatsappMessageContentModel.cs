/*
 * One content entry of an outgoing message: a content type, a template id, and named field values.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Melsano.Commons.Whatsapp.Models.Zenvia
{
    public class ZenviaWhatsappMessageContentModel
    {
        public ZenviaMessageContentTypes Type { get; set; }

        public string TemplateId { get; set; }

        public Dictionary<string, string> Fields { get; set; }
    }
}
