/*
 * General template input with Parameters as an untyped object or as a TemplateParameters subclass;
 * Parameters is required in both.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Amplia.Api.Templates
{
    public class TemplateData : BaseTemplateData
    {
        [Required]
        public object Parameters { get; set; }
    }

    public class TemplateData<TParameters> : BaseTemplateData
        where TParameters : CertificateFormatting.TemplateParameters
    {
        [Required]
        public TParameters Parameters { get; set; }
    }
}
