/*
 * Validates contact details sent by clients: every phone and email has a length cap plus a format
 * attribute. Only the primary phone and primary email carry ConditionalRequired, while the
 * alternative phone and email have no such attribute.
 */
using System.ComponentModel.DataAnnotations;
using Melsano.AmpliaRegNg.Api.Attributes;

namespace Melsano.AmpliaRegNg.Api.Contact
{
    public class ContactData
    {
        [ConditionalRequired(false)]
        [MaxLength(25)]
        [PhoneNumber]
        public string Phone { get; set; }

        [MaxLength(25)]
        [PhoneNumber]
        public string AlternativePhone { get; set; }

        [ConditionalRequired(false)]
        [MaxLength(200)]
        [Email]
        public string EmailAddress { get; set; }

        [MaxLength(200)]
        [Email]
        public string AlternativeEmailAddress { get; set; }
    }
}
