/*
 * Validation outcome split into passed checks, errors, warnings and indeterminate items.
 */
using System.Collections.Generic;
using System.Linq;

namespace Melsano.Signer.Api
{
    public class ValidationResultsModel
    {
        public List<ValidationItemModel> PassedChecks { get; set; }

        public List<ValidationItemModel> Errors { get; set; }

        public List<ValidationItemModel> Warnings { get; set; }

        public List<ValidationItemModel> IndeterminateItens { get; set; }

        /// <summary>
        /// Valid only with no errors and no indeterminate items; warnings and passed checks do not
        /// affect it. Errors and IndeterminateItens must be non-null or Any throws.
        /// </summary>
        public bool IsValid => !Errors.Any() && !IndeterminateItens.Any();
    }
}
