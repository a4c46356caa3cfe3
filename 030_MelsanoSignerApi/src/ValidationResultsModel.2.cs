using System.Collections.Generic;
using System.Linq;

namespace Melsano.Signer.Api
{
    /// <summary>
    /// Result of validation, split into passed checks, errors, warnings and indeterminate items.
    /// </summary>
    public class ValidationResultsModel
    {
        /// <summary>
        /// Validation checks that succeeded.
        /// </summary>
        public List<ValidationItemModel> PassedChecks { get; set; }

        /// <summary>
        /// Errors occurred during validation.
        /// </summary>
        public List<ValidationItemModel> Errors { get; set; }

        /// <summary>
        /// Warnings occurred during validation.
        /// </summary>
        public List<ValidationItemModel> Warnings { get; set; }

        /// <summary>
        /// Validations not possible to be determined.
        /// </summary>
        public List<ValidationItemModel> IndeterminateItens { get; set; }

        /// <summary>
        /// Validation result as signature certificate valid.
        /// </summary>
        public bool IsValid => !Errors.Any() && !IndeterminateItens.Any();
    }

    /// <summary>
    /// One validation outcome. It can nest a full result through InnerValidationResults.
    /// </summary>
    public class ValidationItemModel
    {
        /// <summary>
        /// Type of the validation error, if there are one.
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Friendly message text of the validation result.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Detail message text of the validation result.
        /// </summary>
        public string Detail { get; set; }

        /// <summary>
        /// Inner validation result associated with the main validation message.
        /// </summary>
        public ValidationResultsModel InnerValidationResults { get; set; }
    }
}
