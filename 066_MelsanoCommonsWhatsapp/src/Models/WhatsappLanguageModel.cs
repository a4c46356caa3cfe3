/*
 * Holds the language code sent with a template message request.
 */
namespace Melsano.Commons.Whatsapp.Models
{
    public class WhatsappLanguageModel
    {
        public string Code { get; set; }
    }
}
