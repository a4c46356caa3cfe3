/*
 * Returns rectified participants, each tagged with an Index.
 */
using System.Collections.Generic;

namespace Melsano.Signer.Api.Users
{
    public class RectifyParticipantsResponse
    {
        public List<IndexedRectifiedParticipantModel> RectifiedParticipants { get; set; }
    }
}
