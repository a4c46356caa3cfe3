/*
 * Binds an invite to a user ID, optionally asking for its deletion.
 */
using System;

namespace FendaVan.Servicos.Api.Invites
{
    public class FulfillInviteRequest
    {
        public Guid UserId { get; set; }
        public bool DeleteInvite { get; set; }
    }
}
