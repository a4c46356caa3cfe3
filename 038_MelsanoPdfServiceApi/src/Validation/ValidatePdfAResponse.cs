/*
 * Holds the result of a PDF/A check: the profile that was checked, a compliance flag and the list
 * of failed rules.
 */
using System.Collections.Generic;

namespace Melsano.PdfService.Api.Validation
{
    public class ValidatePdfAResponse
    {
        /// <summary>
        /// Starts as an empty list rather than null, so failures can be added right away.
        /// </summary>
        public List<PdfAValidationRuleDetails> Failures { get; set; } = new List<PdfAValidationRuleDetails>();
        public bool IsCompliant { get; set; }
        public PdfAProfiles Profile { get; set; }
    }
}
