/*
 * Rectified participant tagged with an Index that the caller supplies.
 */
using Melsano.Signer.Api.FlowActions;

namespace Melsano.Signer.Api.Users
{
    public class IndexedRectifiedParticipantModel : RectifiedParticipantModel
    {
        public int Index { get; set; }

        /// <summary>
        /// Builds a new instance with Rectified, Requested and UserId assigned from the source and
        /// Index as given; other members stay at defaults, and a null rectification throws
        /// NullReferenceException.
        /// </summary>
        public static IndexedRectifiedParticipantModel FromRectifiedParticipantModel(RectifiedParticipantModel rectification, int index)
        {
            return new IndexedRectifiedParticipantModel()
            {
                Index = index,
                Rectified = rectification.Rectified,
                Requested = rectification.Requested,
                UserId = rectification.UserId,
            };
        }
    }
}
