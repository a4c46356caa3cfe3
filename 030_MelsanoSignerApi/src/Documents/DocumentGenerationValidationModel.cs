/*
 * Validation report for document generation input: overall validity, error total, an optional
 * general error, column headers and per-entry results with errors and information lines.
 */
using System.Collections.Generic;

namespace Melsano.Signer.Api.Documents
{
    public class DocumentGenerationValidationModel
    {
        public bool IsValid { get; set; }

        public bool HasFlowData { get; set; }

        public int TotalErrors { get; set; }

        public ErrorModel GeneralError { get; set; }

        public List<string> Headers { get; set; }

        public List<EntryInformationValidation> Result { get; set; }
    }

    /// <summary>
    /// Result for one numbered entry of the input.
    /// </summary>
    public class EntryInformationValidation
    {
        public int EntryNumber { get; set; }

        public bool IsValid { get; set; }

        public List<string> Errors { get; set; }

        public List<string> Information { get; set; }
    }
}
