/*
 * Lowercase names for template parts: header, body, footer and button.
 */
namespace Melsano.Commons.Whatsapp.Models
{
    public enum WhatsappComponentTypes
    {
        header,
        body,
        footer,
        button
    }
}
