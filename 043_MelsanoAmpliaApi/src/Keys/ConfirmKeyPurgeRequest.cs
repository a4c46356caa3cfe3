using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Amplia.Api.Keys
{
    /// <summary>
    /// Invalid ids are skipped silently instead of failing the whole request.
    /// </summary>
    public class ConfirmKeyPurgeRequest
    {
        /// <summary>
        /// Ids of keys that are pending for permanent removal (purge) that you wish to confirm belong to the active subscription's context.
        /// Any id that's not valid is ignored.
        /// </summary>
        [Required]
        public List<Guid> Ids { get; set; }
    }
}
