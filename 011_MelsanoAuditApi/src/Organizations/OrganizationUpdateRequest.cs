/*
 * Organization update request, with the same name and key rules as creation.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Audit.Api.Organizations
{
    public class OrganizationUpdateRequest : OrganizationBaseRequest
    {
    }
}
