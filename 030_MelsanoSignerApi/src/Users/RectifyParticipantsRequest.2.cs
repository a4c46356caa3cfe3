using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Users
{
    /// <summary>
    /// Participants to rectify, optionally limited to one organisational unit or one folder. The
    /// participant list is required.
    /// </summary>
    public class RectifyParticipantsRequest
    {
        /// <summary>
        /// Filtra as Identificações retificadas à uma Unidade organizacional
        /// </summary>
        public Guid? OrganizationId { get; set; }

        /// <summary>
        /// Filtra as Identificações retificadas à uma Pasta
        /// </summary>
        public Guid? FolderId { get; set; }

        /// <summary>
        /// Coleção dos participantes a ser retificado pelo serviço de validação de datavalid
        /// </summary>
        [Required]
        public List<ParticipantUserModel> Participants { get; set; }

    }
}
