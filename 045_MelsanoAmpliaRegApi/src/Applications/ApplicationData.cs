/*
 * Input for an application; only Name is marked Required, so Roles and RootRoles may be left null.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaReg.Api.Applications
{
    public class ApplicationData
    {
        [Required]
        public string Name { get; set; }

        public IEnumerable<Roles> Roles { get; set; }

        public IEnumerable<RootRoles> RootRoles { get; set; }
    }
}
