/*
 * Video identification data that also carries an order Number.
 */
namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class VideoIdentificationCompletedModel: VideoIdentificationData
    {
        public string Number { get; set; }
    }
}
