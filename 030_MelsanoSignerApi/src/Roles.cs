/*
 * Role values: Admin 0 through Operator 3 are implicit, and the rest are pinned from 4 to 13.
 * Administrator and SubscriptionAdministrator share Admin's value, so they compare equal to it,
 * and ToString may return any of the three names.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using Melsano.DataAnnotations;

namespace Melsano.Signer.Api
{
    public enum Roles
    {
        Admin,
        Manager,
        Basic,
        Operator,
        // Members the site uses that this version lacked (values appended).
        Signer = 4,
        Administrator = Admin,
        SignerUser = 5,
        CanManageFolderAccesses = 6,
        SubscriptionAdministrator = Admin,
        SubscriptionAgent = 8,
        SubscriptionAdmin = 9,
        SubscriptionOwner = 10,
        None = 11,
        RootFolder = 12,
        AppBoss = 13

    }
}
