/*
 * Checks sorted into passed, errors and warnings; IsValid is true when Errors is empty, ignores
 * warnings, and needs Errors to be non-null because Any throws on null.
 */
using System.Collections.Generic;
using System.Linq;

namespace FendaVan.Servicos.Api
{
    public class ValidationResultsModel
    {
        public List<ValidationItemModel> PassedChecks { get; set; }
        public List<ValidationItemModel> Errors { get; set; }
        public List<ValidationItemModel> Warnings { get; set; }
        public bool IsValid { get { return !Errors.Any(); } }
    }
}
