/*
 * Batch of participants to rectify, optionally scoped by organization and folder; Required rejects
 * only a null list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Users
{
    public class RectifyParticipantsRequest
    {
        public Guid? OrganizationId { get; set; }

        public Guid? FolderId { get; set; }

        [Required]
        public List<ParticipantUserModel> Participants { get; set; }
    }
}
