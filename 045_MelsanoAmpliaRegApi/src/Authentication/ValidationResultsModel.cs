/*
 * Sorts validation outcomes into passed checks, errors and warnings; IsValid is true exactly when
 * Errors is empty, so warnings never make it false.
 */
using System.Collections.Generic;
using System.Linq;

namespace Melsano.AmpliaReg.Api.Authentication
{
    public class ValidationResultsModel
    {
        public List<ValidationItemModel> PassedChecks { get; set; }

        public List<ValidationItemModel> Errors { get; set; }

        public List<ValidationItemModel> Warnings { get; set; }

        public bool IsValid => !Errors.Any();
    }
}
