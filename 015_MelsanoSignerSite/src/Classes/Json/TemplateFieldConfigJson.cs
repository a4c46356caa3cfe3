using System.Collections.Generic;

namespace Melsano.Signer.Site.Classes.Json
{
    /// <summary>
    /// Per-field settings of a template field, stored as JSON in TemplateField.JsonConfig.
    /// </summary>
    public class TemplateFieldConfigJson
    {
        public HashSet<string> AllowedValues { get; set; }
        public string PositiveValue { get; set; }
        public string NegativeValue { get; set; }
    }
}
