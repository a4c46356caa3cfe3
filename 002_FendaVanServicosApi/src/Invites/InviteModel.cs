/*
 * Stored invite as returned: its ID, owning subscription, target email address and granted roles.
 */
using System;

namespace FendaVan.Servicos.Api.Invites
{
    public class InviteModel
    {
        public Guid Id { get; set; }
        public Guid SubscriptionId { get; set; }
        public string EmailAddress { get; set; }
        public InviteRoles InviteRoles { get; set; }
    }
}
