/*
 * Adds to User a default-identifier accessor that throws instead of returning null.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Classes;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Entities;

namespace Melsano.Signer.Site.Entities
{
    public partial class User : Agent, IUser<Subscription, SubscriptionAccess, EntityTypes, Roles, RootRoles>
    {

        /// <summary>
        /// Returns the result of GetDefaultIdentifier when it is not null, and throws
        /// InvalidOperationException otherwise.
        /// </summary>
        public IdentifierDto GetRequiredDefaultIdentifier()
        {
            return
                GetDefaultIdentifier()
                ?? throw new InvalidOperationException("User has no default identifier");
        }
    }
}
