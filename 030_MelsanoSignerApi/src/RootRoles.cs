using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using Melsano.DataAnnotations;

namespace Melsano.Signer.Api
{
    /// <summary>
    /// Admin is zero, so default(RootRoles) is Admin; declaration order fixes each value.
    /// </summary>
    public enum RootRoles
    {
        Admin,
        Basic,
        DocumentCreator,
        OrganizationCreator,
        BillingAdmin,
        DsrAdmin,
        Monitor,
        // Members the site uses that this version lacked (values appended).
        Administrator = Admin

    }
}
