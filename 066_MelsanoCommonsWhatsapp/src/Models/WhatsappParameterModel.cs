/*
 * Template parameter shapes: a base carrying the parameter type, and a text variant whose
 * constructors set the type to text, optionally with the text itself.
 */
namespace Melsano.Commons.Whatsapp.Models
{
    public class WhatsappParameterModel
    {
        public WhatsappParameterTypes Type { get; set; }
    }

    public class WhatsappTextParameterModel : WhatsappParameterModel
    {
        public WhatsappTextParameterModel()
        {
            Type = WhatsappParameterTypes.text;
        }

        public WhatsappTextParameterModel(string text) : this()
        {
            Text = text;
        }

        public string Text { get; set; }
    }
}
