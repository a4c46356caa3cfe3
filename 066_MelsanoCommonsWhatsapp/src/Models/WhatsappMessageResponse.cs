/*
 * Shape of a send reply: a list of messages, each carrying only an id.
 */
using System.Collections.Generic;

namespace Melsano.Commons.Whatsapp.Models
{
    public class WhatsappMessageResponse
    {
        public List<WhatsappMessageResultModel> Messages { get; set; }
    }

    public class WhatsappMessageResultModel
    {
        public string Id { get; set; }
    }
}
