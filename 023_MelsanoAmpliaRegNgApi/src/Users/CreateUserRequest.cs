/*
 * Adds a required identifier of at most 20 characters, which also carries a flavour-specific
 * attribute, plus an optional contact.
 */
using Melsano.AmpliaRegNg.Api.Attributes;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Users
{
    public class CreateUserRequest : BaseUserRequest
    {
        [MaxLength(20)]
        [FlavourIdentifier]
        [Required]
        public string Identifier { get; set; }
        public Melsano.AmpliaRegNg.Api.Contact.ContactData Contact { get; set; }
    }
}
