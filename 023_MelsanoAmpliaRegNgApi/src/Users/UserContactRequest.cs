/*
 * Binds a contact to a user. UserId carries a non-default requirement and the contact is required.
 */
using Melsano.DataAnnotations;
using Melsano.AmpliaRegNg.Api.Contact;
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Users
{
    public class UserContactRequest
    {
        [RequiredNonDefault]
        public Guid UserId { get; set; }

        [Required]
        public ContactData Contact { get; set; }
    }
}
