/*
 * Outgoing WhatsApp message: sender, recipient and a list of content entries sent together.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Melsano.Commons.Whatsapp.Models.Zenvia
{
    public class ZenviaWhatsappMessageModel
    {
        public string From { get; set; }

        public string To { get; set; }

        public List<ZenviaWhatsappMessageContentModel> Contents { get; set; }
    }
}
