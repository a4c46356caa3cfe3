/*
 * Requests a timestamp for a PDF by path, with a PAdES policy, output settings and a timestamp
 * requester.
 */
using Melsano.Pki.Pades;


namespace Melsano.WebPki.CommonApi {
    public class TimestampPdfRequest {
        public string FilePath { get; set; }
        public PadesPolicies Policy { get; set; }
        public FileOutputModel Output { get; set; }
        public TimestampRequesterModel TsRequester { get; set; }
    }
}
