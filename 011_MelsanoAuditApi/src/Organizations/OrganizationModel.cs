/*
 * Full organization model, with exactly the OrganizationSummary fields.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Audit.Api.Organizations
{
    public class OrganizationModel : OrganizationSummary
    {
    }
}
