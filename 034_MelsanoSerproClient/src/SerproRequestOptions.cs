/*
 * Per-call options. buildHeaders turns a non-blank tag and trace id into headers, and
 * EnableSignature into x-signature.
 */
using Melsano.SerproClient.Api;

namespace Melsano.SerproClient
{
    public class SerproRequestOptions
    {
        public string RequestTag { get; set; }
        public string RequestTraceId { get; set; }
        public bool EnableSignature { get; set; }
    }
}
