using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Audit.Api.Organizations
{
    /// <summary>
    /// Adds only an optional Guid, and the name and key rules come from the base request.
    /// </summary>
    public class OrganizationCreateRequest : OrganizationBaseRequest
    {
        /// <summary>
        /// Explicit Identifier Value to use.  (Use to ensure stable identifiers across the graph API)
        /// </summary>
        public Guid? Identifier { get; set; }
    }
}
