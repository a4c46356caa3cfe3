/*
 * A document batch fixed as Signature type, holding the storage ids of its arguments, of the
 * hashes to sign and of the completed signatures. The last can only be assigned from within this
 * assembly.
 */
using Melsano.Signer.Api;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.Signer.Site.Entities
{
    public class SignatureBatch : DocumentBatch
    {
        public override BatchTypes Type => BatchTypes.Signature;

        [MaxLength(200)]
        public string ArgumentsStorageId { set; get; }

        /// <summary>
        /// Id to a <see cref="Melsano.Signer.Api.ToSignHashResponse"/>.
        /// </summary>
        [MaxLength(200)]
        public string ToSignHashesStorageId { set; get; }

        /// <summary>
        /// Id to a <see cref="Melsano.Signer.Api.CompleteSignatureResponse"/>.
        /// </summary>
        [MaxLength(200)]
        public string CompletedSignaturesStorageId { get; internal set; }
    }
}
