using DataAnnotations = System.ComponentModel.DataAnnotations;
using Melsano.DataAnnotations;
using System;
using System.Collections.Generic;
using Melsano.Spa.Api;

namespace Melsano.AmpliaRegNg.Api.Saf
{
    /// <summary>
    /// Base paginated search parameters carrying the SAF search type and a feature filter.
    /// </summary>
    public class ValidationSafListPaginatedSearchParams : PaginatedSearchParams
    {
        /// <summary>
        /// SAF Validation Type for the search.
        /// Allows validation rules for paginated occurrences.
        /// </summary>
        
        public SafSearchTypes Type { get; set; }

        /// <summary>
        /// List of features to filter occurrences.
        /// </summary>
        public List<Guid> Features { get; set; }
    }
}
