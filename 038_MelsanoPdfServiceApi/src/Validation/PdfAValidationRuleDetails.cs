/*
 * Describes one failed PDF/A rule by its specification, clause and description text.
 */
namespace Melsano.PdfService.Api.Validation
{
    public class PdfAValidationRuleDetails
    {
        public string Specification { get; set; }
        public string Clause { get; set; }
        public string Description { get; set; }
    }
}
