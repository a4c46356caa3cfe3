/*
 * Pairs a template field's id with the value given for it.
 */
using System;

namespace Melsano.Signer.Site.Classes.Dto
{
    public class TemplateFieldValueDto
    {
        public Guid FieldId { get; set; }
        public string Value { get; set; }
    }
}
