/*
 * Describes an invite by its Guid, owning subscription, email address and optional InviteRoles.
 * The claim code is not included.
 */
using Melsano.BStamper.Api;
using System;

namespace Melsano.BStamper.Api.Invites
{
    public class InviteModel
    {
        public Guid Id { get; set; }
        public Guid SubscriptionId { get; set; }
        public string? EmailAddress { get; set; }
        public InviteRoles? InviteRoles { get; set; }
    }
}
