/*
 * Wraps a single Base64 string, used as the Timestamp of CheckStampRequest.
 */
namespace Melsano.SerproClient.Api
{
    public class Timestamp
    {
        public string Base64 { get; set; }
    }
}
