/*
 * Request body for completing a signature, carrying a state string and the signature bytes, both
 * required.
 */
using System.ComponentModel.DataAnnotations;
using Melsano.DataAnnotations;
using Melsano.Spa.Api;

namespace Melsano.TelreTo.Api.SignatureSessions {
  public class CompleteSignatureRequest {
    [Required()]
    public string State { get; set; }
    [Required()]
    public byte[] Signature { get; set; }
  }
}
