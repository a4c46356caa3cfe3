/*
 * A document batch whose type is fixed as Restoration, carrying the storage ids of its input
 * arguments and of its result.
 */
using Melsano.Signer.Api;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.Signer.Site.Entities
{
    public class RestorationBatch : DocumentBatch
    {
        public override BatchTypes Type => BatchTypes.Restoration;

        [MaxLength(200)]
        public string ArgumentsStorageId { set; get; }

        [MaxLength(200)]
        public string ResultStorageId { set; get; }
    }
}
