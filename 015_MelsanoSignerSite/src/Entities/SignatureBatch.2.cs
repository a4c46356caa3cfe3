/*
 * Document batch of the signature type, holding storage references for its arguments, the hashes
 * to sign and the completed signatures.
 */
using System.ComponentModel.DataAnnotations;
using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Entities {
    public class SignatureBatch: DocumentBatch {

        public override BatchTypes Type => BatchTypes.Signature;

        [MaxLength(200)]
        public string? ArgumentsStorageId { get; set; }

        [MaxLength(200)]
        public string? ToSignHashesStorageId { get; set; }

        /// <summary>
        /// The internal setter lets only this assembly record the completed signatures.
        /// </summary>
        [MaxLength(200)]
        public string? CompletedSignaturesStorageId { get; internal set; }

    }
}
