/*
 * Request carrying a PFX file's bytes, marked Required for model validation, and an optional
 * password.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Certificates;

public class ReplaceInstanceSignatureCertificateRequest
{
    public ReplaceInstanceSignatureCertificateRequest()
    {
    }
    [Required]
    public byte[] Pfx { get; set; }
    public string Password { get; set; }
}
