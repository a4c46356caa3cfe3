/*
 * Tags a participant rectification with an integer index so each result can be matched back to its
 * position.
 */
using Melsano.Signer.Api.Attributes;
using Melsano.Signer.Api.FlowActions;

namespace Melsano.Signer.Api.Users
{
    public class IndexedRectifiedParticipantModel : RectifiedParticipantModel
    {
        public int Index { get; set; }

        public static IndexedRectifiedParticipantModel FromRectifiedParticipantModel(RectifiedParticipantModel rectification, int index)
        {
            // Copies Rectified, Requested and UserId into a new object; a null rectification
            // throws NullReferenceException.
            return new IndexedRectifiedParticipantModel
            {
                Index = index,
                Rectified = rectification.Rectified,
                Requested = rectification.Requested,
                UserId = rectification.UserId
            };
        }
    }
}
