/*
 * One quiz question with its answer, both plain strings.
 */
namespace Melsano.AmpliaRegNg.Api.VideoConference
{
    public class QuizItem
    {
        public string Question { get; set; }
        public string Answer { get; set; }
    }
}
