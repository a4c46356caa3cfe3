/*
 * Describes one input field of a template, tied to the template by TemplateId, with the values
 * filled in for each document.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Classes.Json;

namespace Melsano.Signer.Site.Entities
{
    public class TemplateField
    {
        public Guid Id { get; set; }

        [MaxLength(100)]
        public string Name { get; set; }

        [MaxLength(500)]
        public string Description { get; set; }

        /// <summary>
        /// Key identifies the field in Template.FieldsDictionary and in TemplateDefinedKeys.
        /// </summary>
        public string Key { get; set; }

        public TemplateFieldTypes Type { get; set; }

        public int Order { get; set; }

        public bool IsRequired { get; set; }

        public bool IsTemplateDefined { get; set; }

        public Guid TemplateId { get; set; }
        public Template Template { get; set; }

        public List<TemplateFieldValue> TemplateFieldValues { get; set; }

        public string JsonConfig { get; set; }

        /// <summary>
        /// Only JsonConfig is persisted, because Config is NotMapped.
        /// </summary>
        [NotMapped]
        public TemplateFieldConfigJson Config { get; set; }
    }
}
