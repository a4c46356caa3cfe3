/*
 * Template parameter types, where text is the only kind defined.
 */
namespace Melsano.Commons.Whatsapp.Models
{
    public enum WhatsappParameterTypes
    {
        text
    }
}
