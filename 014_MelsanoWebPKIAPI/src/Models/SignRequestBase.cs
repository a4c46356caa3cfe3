/*
 * Holds the shared signing input: content or file path, signer thumbprint, output settings, trust
 * arbitrators with a clear flag, and a timestamp requester.
 */
using Melsano.Pki;
using System.Collections.Generic;


namespace Melsano.WebPKI.API.Models {
    public class SignRequestBase {
        public string Content { get; set; }

        public string FilePath { get; set; }

        public byte[] CertificateThumbprint { get; set; }

        public FileOutputModel Output { get; set; }

        public List<TrustArbitratorModel> TrustArbitrators { get; set; }

        public bool ClearPolicyTrustArbitrators { get; set; }

        public TimestampRequesterModel TsRequester { get; set; }
    }
}
