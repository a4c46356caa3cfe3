/*
 * Key template input in two forms: Parameters as an untyped object, or Parameters typed to a
 * TemplateParameters subclass. Both forms mark Parameters as Required.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Amplia.Api.Templates
{
    public class PKTemplateData : BasePKTemplateData
    {
        [Required]
        public object Parameters { get; set; }
    }

    public class PKTemplateData<TParameters> : BasePKTemplateData
        where TParameters : CertificateFormatting.TemplateParameters
    {
        [Required]
        public TParameters Parameters { get; set; }
    }
}
