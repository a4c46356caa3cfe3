/*
 * Template component shapes: a type with parameters, and a button variant whose constructor sets
 * the type to button, with index "0" and subtype "url" as defaults.
 */
using System.Collections.Generic;

namespace Melsano.Commons.Whatsapp.Models
{
    public class WhatsappComponentModel
    {
        public WhatsappComponentTypes Type { get; set; }
        public List<WhatsappParameterModel> Parameters { get; set; }
    }

    public class WhatsappButtonComponentModel : WhatsappComponentModel
    {
        public WhatsappButtonComponentModel()
        {
            Type = WhatsappComponentTypes.button;
        }

        public string Index { get; set; } = "0";

        public string SubType { get; set; } = "url";
    }
}
