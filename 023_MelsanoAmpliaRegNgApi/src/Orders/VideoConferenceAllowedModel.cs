/*
 * Payload naming, by Number, the order allowed a video conference.
 */
namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class VideoConferenceAllowedModel
    {
        public string Number { get; set; }
    }
}
