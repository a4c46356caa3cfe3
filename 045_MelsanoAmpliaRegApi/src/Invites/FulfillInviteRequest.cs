/*
 * Names the UserId that fulfills an invite and whether to delete it.
 */
using System;

namespace Melsano.AmpliaReg.Api.Invites
{
    public class FulfillInviteRequest
    {
        public Guid UserId { get; set; }

        public bool DeleteInvite { get; set; }
    }
}
