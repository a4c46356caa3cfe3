/*
 * Template field definitions. TemplateFieldData carries a name, key, type, order, required flag,
 * allowed values and positive and negative values, and TemplateFieldModel adds an optional Id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Templates {
    public class TemplateFieldData {

        [MaxLength(100)]
        [Required]
        public string Name { get; set; }

        [MaxLength(500)]
        public string Description { get; set; }
        [Required]
        public string Key { get; set; }
        public TemplateFieldTypes Type { get; set; }
        public int Order { get; set; }
        public bool IsRequired { get; set; }
        public bool IsTemplateDefined { get; set; }
        /// <summary>
        /// Because this is a HashSet, duplicate allowed values collapse into one entry; null means
        /// no list was given.
        /// </summary>
        public HashSet<string> AllowedValues { get; set; }
        public string PositiveValue { get; set; }
        public string NegativeValue { get; set; }
    }

    public class TemplateFieldModel : TemplateFieldData {
        public Guid? Id { get; set; }
    }
}
