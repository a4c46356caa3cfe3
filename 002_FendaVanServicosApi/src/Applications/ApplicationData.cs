/*
 * Application input data: data annotations require Name, while Roles, RootRoles and GrantAppId
 * have no validation attribute and may be null.
 */
using FendaVan.Servicos.Api.Authorization;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace FendaVan.Servicos.Api.Applications
{
    public class ApplicationData
    {
        [Required]
        public string Name { get; set; }
        public IEnumerable<Roles> Roles { get; set; }
        public IEnumerable<RootRoles> RootRoles { get; set; }
        public string GrantAppId { get; set; }
    }
}
