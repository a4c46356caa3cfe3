/*
 * One details card row: a localized field name and field value, both required.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Psc.Api.PendingSignatures
{
    public class DetailsCardItem
    {
        [Required]
        public LocalizedString FieldName { get; set; }
        [Required]
        public LocalizedString FieldValue { get; set; }
    }
}
