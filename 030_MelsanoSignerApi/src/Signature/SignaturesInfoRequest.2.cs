/*
 * Request to read signature info for a file; FileId and MimeType are required. Offset is marked
 * SwaggerExclude and is null when absent.
 */
using Melsano.Signer.Api.Attributes;
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Signature {
    public class SignaturesInfoRequest {
        [Required]
        public Guid FileId { get; set; }
        [Required]
        public string MimeType { get; set; }
        [SwaggerExclude]
        public int? Offset { get; set; }
        public SignatureTypes SignatureType { get; set; }
        public Guid? SecurityContextId { get; set; }
    }
}
