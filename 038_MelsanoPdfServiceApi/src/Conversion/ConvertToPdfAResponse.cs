/*
 * Reports the result of a conversion: the validation results for the input and the output, and
 * whether an output file was created.
 */
using Melsano.PdfService.Api.Validation;

namespace Melsano.PdfService.Api.Conversion
{
    public class ConvertToPdfAResponse
    {
        public ValidatePdfAResponse InputValidation { get; set; }
        public bool OutputCreated { get; set; }
        public ValidatePdfAResponse OutputValidation { get; set; }
    }
}
