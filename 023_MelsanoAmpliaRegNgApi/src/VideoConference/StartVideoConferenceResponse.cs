/*
 * Connection info for a started conference plus a list of question-answer pairs.
 */
using System.Collections.Generic;

namespace Melsano.AmpliaRegNg.Api.VideoConference
{
    public class StartVideoConferenceResponse
    {
        public VideoConferenceInfo VideoConferenceInfo { get; set; }

        public List<QuizItem> Quiz { get; set; }
    }
}
