/*
 * Minimal request with a Required name and a Format checked by RequiredNonDefault.
 */
using Melsano.DataAnnotations;

using System.ComponentModel.DataAnnotations;

namespace Melsano.Amplia.Api.Templates
{
    public class CreatePKTemplateRequest
    {
        [Required]
        public string Name { get; set; }

        [RequiredNonDefault]
        public CertificateFormats Format { get; set; }
    }
}
