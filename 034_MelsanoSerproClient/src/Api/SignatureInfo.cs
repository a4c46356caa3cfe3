/*
 * Raw response text and stamp header value that SerproService captures when signing is enabled.
 */
namespace Melsano.SerproClient.Api
{
    public class SignatureInfo
    {
        public string RawResponse { get; set; }
        public string Stamp { get; set; }
    }
}
