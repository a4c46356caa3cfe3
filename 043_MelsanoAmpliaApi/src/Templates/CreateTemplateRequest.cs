/*
 * Like the key template request, but it also carries a Kind. Both enums are checked by
 * RequiredNonDefault, and Name is checked by Required.
 */
using Melsano.DataAnnotations;

using System.ComponentModel.DataAnnotations;

namespace Melsano.Amplia.Api.Templates
{
    public class CreateTemplateRequest
    {
        [Required]
        public string Name { get; set; }

        [RequiredNonDefault]
        public CertificateKinds Kind { get; set; }

        [RequiredNonDefault]
        public CertificateFormats Format { get; set; }
    }
}
