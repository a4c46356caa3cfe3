/*
 * Describes an application for input. Data annotation validation requires Name, while the Roles
 * and RootRoles lists are optional.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.BStamper.Api.Applications
{
    public class ApplicationData
    {
        [Required]
        public string? Name { get; set; }
        public IEnumerable<Roles>? Roles { get; set; }
        public IEnumerable<RootRoles>? RootRoles { get; set; }
    }
}
