/*
 * Request carrying dossier and agreement signature bytes and a State string. An optional
 * Description is capped at 500 characters by validation.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders {
    public class CompleteConfirmationSignaturesRequest {
        public byte[] DossierSignature { get; set; }
        public byte[] AgreementSignature { get; set; }
        public string State { get; set; }
        [MaxLength(500)]
        public string Description { get; set; }
    }
}
