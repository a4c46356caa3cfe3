/*
 * Outgoing message bodies: a recipient with fixed product and recipient-type values, and a
 * template variant that fixes its type to "template" and carries the template.
 */
namespace Melsano.Commons.Whatsapp.Models
{
    public class WhatsappMessageModel
    {
        public string To { get; set; }
        public string MessagingProduct { get; private set; } = "whatsapp";
        public string RecipientType { get; private set; } = "individual";
    }

    public class WhatsappTemplateMessageModel : WhatsappMessageModel
    {
        public string Type { get; private set; } = "template";
        public WhatsappTemplateModel Template { get; set; }
    }
}
