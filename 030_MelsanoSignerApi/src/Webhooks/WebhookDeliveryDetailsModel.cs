/*
 * One delivery with its payload, response body, error message and a flag set when the response is
 * truncated.
 */
namespace Melsano.Signer.Api.Webhooks
{
    public class WebhookDeliveryDetailsModel : WebhookDeliveryModel
    {
        public string Payload { get; set; }

        public string ResponseBody { get; set; }

        public string ErrorMessage { get; set; }

        public bool IsResponseTruncated { get; set; }
    }
}
