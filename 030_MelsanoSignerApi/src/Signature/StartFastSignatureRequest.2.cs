/*
 * Requests that start a fast signature. The base carries the required file, an authentication
 * flag, a title and a destination organization or folder. StartFastSignatureRequest adds the
 * required certificate bytes and an optional attribute certificate id.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Signature {
    public class StartFastSignatureRequest : BaseStartFastSignatureRequest {
        [Required]
        public byte[] Certificate { get; set; }
        public Guid? AttributeCertificateId { get; set; }
    }

    public class BaseStartFastSignatureRequest {
        [Required]
        public SignatureFileModel File { get; set; }
        public bool IsAuthentication { get; set; }
        public int? UserTimeZoneOffset { get; set; }
        public string Title { get; set; }
        public Guid? OrganizationId { get; set; }
        public Guid? FolderId { get; set; }
        public string NewFolderName { get; set; }
    }
}
