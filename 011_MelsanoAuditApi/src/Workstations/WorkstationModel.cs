/*
 * Workstation summary extended with an optional summary of its organization.
 */
using Melsano.Audit.Api.Organizations;

namespace Melsano.Audit.Api.Workstations
{
    public class WorkstationModel : WorkstationSummary
    {
        public OrganizationSummary? Organization { get; set; }
    }
}
