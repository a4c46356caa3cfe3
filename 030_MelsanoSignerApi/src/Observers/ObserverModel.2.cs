/*
 * Creating an observer requires a participant user and may set a notification language. The read
 * model adds an id, and edits address an observer by id with an email address.
 */
using System;
using System.ComponentModel.DataAnnotations;

using Melsano.Signer.Api.Users;

namespace Melsano.Signer.Api.Observers
{
    public class ObserverCreateModel
    {
        [Required]
        public ParticipantUserModel User { get; set; }

        public NotificationLanguage? NotificationLanguage { get; set; }
    }

    public class ObserverModel
    {
        public Guid Id { get; set; }

        public ParticipantUserModel User { get; set; }

        public NotificationLanguage? NotificationLanguage { get; set; }
    }

    public class ObserverEditModel
    {
        public Guid ObserverId { get; set; }

        public string EmailAddress { get; set; }

        public NotificationLanguage? NotificationLanguage { get; set; }
    }
}
