/*
 * Response describing an issued certificate: a validity window given as two DateTimeOffset values,
 * the authority name, raw content bytes, a label and a State string.
 */
using System;

namespace Melsano.AmpliaRegNg.Api.Orders {
    public class CompleteCertificateIssuingResponse {
        public DateTimeOffset CertificateValidityStart { get; set; }
        public DateTimeOffset CertificateValidityEnd { get; set; }
        public string AuthorityName { get; set; }
        public byte[] CertificateContent { get; set; }
        public string CertificateLabel { get; set; }
        public string State { get; set; }
    }
}
