/*
 * Holds one validation finding: type, message, detail and nested results, so results can form a
 * tree.
 */
using Melsano.Pki;
using System;

namespace Melsano.WebPKI.API.Models {
    public class ValidationItemModel {
        public ValidationItemTypes Type { get; set; }

        public String Message { get; set; }

        public String Detail { get; set; }

        public ValidationResultsModel InnerValidationResults { get; set; }
    }
}
