/*
 * Request for preparing a signature, pairing an uploaded file with a certificate identified by
 * Guid.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Melsano.DataAnnotations;
using Melsano.Spa.Api;

namespace Melsano.TelreTo.Api.SignatureSessions {
  public class PrepareSignatureRequest {
    public UploadModel File { get; set; }
    public Guid CertificateId { get; set; }
  }
}
