/*
 * Groups validation items into passed checks, errors and warnings; each item can nest further
 * results.
 */
using System.Collections.Generic;

namespace Melsano.WebPKI.API.Models {
    public class ValidationResultsModel {
        public List<ValidationItemModel> PassedChecks { get; set; }

        public List<ValidationItemModel> Errors { get; set; }

        public List<ValidationItemModel> Warnings { get; set; }
    }
}
