/*
 * Stored invite: its id, its subscription, the email address and the granted InviteRoles.
 */
using System;

namespace Melsano.AmpliaReg.Api.Invites
{
    public class InviteModel
    {
        public Guid Id { get; set; }

        public Guid SubscriptionId { get; set; }

        public string EmailAddress { get; set; }

        public InviteRoles InviteRoles { get; set; }
    }
}
