/*
 * Holds contact details for binding and validation: the phone and email are required, the
 * alternatives are optional, and each value is checked by the custom phone or email attribute.
 */
using Melsano.AmpliaRegNg.Api.Attributes;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Contact
{
    public class ContactRequest
    {
        #region Properties

        [Required]
        [PhoneNumber]
        public string Phone { get; set; }
        [PhoneNumber]
        public string AlternativePhone { get; set; }
        [Required]
        [Email]
        public string EmailAddress { get; set; }
        [Email]
        public string AlternativeEmailAddress { get; set; }

        #endregion
    }
}
