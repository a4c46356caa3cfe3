/*
 * Provider-neutral send result handed back to callers: a list of messages, each holding one id.
 */
using System.Collections.Generic;

namespace Melsano.Commons.Whatsapp.Models
{
    public class WhatsappSendResponse
    {
        public List<WhatsappSendResponseMessage> Messages { get; set; }
    }

    public class WhatsappSendResponseMessage
    {
        public string Id { get; set; }
    }
}
