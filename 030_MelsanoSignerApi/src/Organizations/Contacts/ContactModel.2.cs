/*
 * Contact models built on a shared ContactBase for read and search shapes. An abstract request
 * base holds validation rules that apply identically to create and update, because both subclasses
 * add nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

using Melsano.Signer.Api.Users;

namespace Melsano.Signer.Api.Organizations.Contacts
{
    public class BatchCreateContactsRequest
    {
        /// <summary>
        /// Required cannot fail on a non-nullable enum, and Contacts and UploadId are both optional
        /// here.
        /// </summary>
        [Required]
        public BatchCreateContactsType Type { get; set; }

        public List<CreateContactRequest>? Contacts { get; set; }

        public string? UploadId { get; set; }
    }

    public class ContactBase
    {
        public string? Name { get; set; }

        public string? EmailAddress { get; set; }

        public string? Identifier { get; set; }

        public IdentifierTypes? IdentifierType { get; set; }

        public string IdentifierTypeCode { get; set; }

        public string Description { get; set; }

        public string Phone { get; set; }
    }

    public class ContactModel : ContactBase
    {
        public Guid Id { get; set; }
    }

    public abstract class ContactRequestBase 
    {
        [Required]
        public string Name { get; set; }

        /// <summary>
        /// EmailAddress lets null through, so it is Required that makes the address mandatory.
        /// </summary>
        [Required]
        [EmailAddress]
        public string EmailAddress { get; set; }

        /// <summary>
        /// Length caps are 256 characters for Identifier and 25 for Phone, and both are skipped
        /// when the value is null.
        /// </summary>
        [MaxLength(256)]
        public string? Identifier { get; set; }

        public IdentifierTypes? IdentifierType { get; set; }

        public string Description { get; set; }

        [MaxLength(25)]
        public string? Phone { get; set; }
    }

    public class CreateContactRequest : ContactRequestBase
    {
    }

    public class ParticipantSearchItem : ContactBase
    {
        public ContactOrigin Origin { get; set; }

        public Guid SourceId { get; set; }

        public string? NotificationLanguageCode { get; set; }

        public NotificationLanguage? NotificationLanguage { get; set; }

        /// <summary>
        /// Initialized to an empty list, so a search item without identifiers holds an empty list
        /// instead of null.
        /// </summary>
        public List<UserIdentifierModel> Identifiers { get; set; } = new List<UserIdentifierModel>();
    }

    public class UpdateContactRequest : ContactRequestBase
    {
    }
}
