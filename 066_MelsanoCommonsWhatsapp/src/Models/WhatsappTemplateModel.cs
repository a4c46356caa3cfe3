/*
 * A template request part: its name, its language and an optional component list.
 */
using System.Collections.Generic;

namespace Melsano.Commons.Whatsapp.Models
{
    public class WhatsappTemplateModel
    {
        public string Name { get; set; }
        public WhatsappLanguageModel Language { get; set; }
        public List<WhatsappComponentModel> Components { get; set; }
    }
}
