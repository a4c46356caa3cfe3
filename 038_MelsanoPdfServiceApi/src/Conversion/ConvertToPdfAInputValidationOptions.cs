/*
 * Holds the switches that control the check of the input file for a conversion. Profile is
 * nullable, so it can be left unset.
 */
namespace Melsano.PdfService.Api.Conversion
{
    public class ConvertToPdfAInputValidationOptions
    {
        public bool SkipProfileValidation { get; set; }
        public bool IgnoreExistingSignatures { get; set; }
        public PdfAProfiles? Profile { get; set; }
    }
}
