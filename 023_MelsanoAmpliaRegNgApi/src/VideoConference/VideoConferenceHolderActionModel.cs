using System.ComponentModel.DataAnnotations;
using Melsano.Spa.Api;

namespace Melsano.AmpliaRegNg.Api.VideoConference
{
    /// <summary>
    /// Holder's current step; the ticket and state fields depend on ActionStep, as each summary
    /// notes.
    /// </summary>
    public class VideoConferenceHolderActionModel
    {
        /// <summary>
        /// Null when no step is active.
        /// </summary>
        public VideoConferenceActionSteps? ActionStep { get; set; }

        public FileModel Agreement { get; set; }

        /// <summary> Available when ActionStep = ReadAgreement </summary>
        public string AcceptAgreementTicket { get; set; }

        /// <summary> Available when ActionStep = IssueKey1 </summary>
        public string IssueKey1 { get; set; }

        /// <summary> Available when ActionStep = Liveness. Values: None | Pending | Cancelling </summary>
        public string LivenessAccessState { get; set; }

        /// <summary> Available when ActionStep = Liveness and LivenessAccessState = Cancelling </summary>
        public string LivenessCancellationAccessState { get; set; }
    }
}
