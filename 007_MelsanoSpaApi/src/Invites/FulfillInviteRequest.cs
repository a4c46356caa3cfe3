/*
 * Names a user by id for fulfilling an invite, plus a flag for whether the invite is to be
 * deleted.
 */
using System;

namespace Melsano.Spa.Api.Invites
{
    public class FulfillInviteRequest
    {
        public Guid UserId { get; set; }
        public bool DeleteInvite { get; set; }
    }
}
