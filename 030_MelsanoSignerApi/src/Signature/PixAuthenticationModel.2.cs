/*
 * Pix payment evidence: the end-to-end id, the key used and the payment date with its offset.
 */
using System;

namespace Melsano.Signer.Api.Signature {
    public class PixAuthenticationModel {
        public string EndToEndId { get; set; }
        public string PixKey { get; set; }
        public DateTimeOffset PaymentDate { get; set; }
    }
}
