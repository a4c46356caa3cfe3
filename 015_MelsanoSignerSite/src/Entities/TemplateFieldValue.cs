/*
 * Holds the value of one template field for one document, linking both through their foreign keys.
 */
namespace Melsano.Signer.Site.Entities
{
    public class TemplateFieldValue
    {
        public Guid Id { get; set; }

        public string Value { get; set; }

        public Guid TemplateFieldId { get; set; }
        public TemplateField TemplateField { get; set; }

        public Guid DocumentId { get; set; }
        public Document Document { get; set; }
    }
}
