/*
 * Enumerations for contact handling: how a batch of contacts is supplied, and where a contact
 * record comes from.
 */
using Melsano.DataAnnotations;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Melsano.Signer.Api.Organizations.Contacts
{
    public enum BatchCreateContactsType
    {
        Contacts,
        Csv
    }

    public enum ContactOrigin
    {
        Contact,
        OrganizationUser,
        ExternalOrganizationUser
    }
}
