using System.Collections.Generic;
namespace Melsano.Signer.Api.Users
{
    /// <summary>
    /// Rectified participants, each carrying the index it had in the request.
    /// </summary>
    public class RectifyParticipantsResponse
    {
        /// <summary>
        /// Coleção dos participantes retificados e solicitados
        /// </summary>
        public List<IndexedRectifiedParticipantModel> RectifiedParticipants { get; set; }


    }
}
