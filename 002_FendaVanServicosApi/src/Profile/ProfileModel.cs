using FendaVan.Servicos.Api.Authorization;
using System;
using System.Collections.Generic;

namespace FendaVan.Servicos.Api.Profile
{
    /// <summary>
    /// The signed-in user's profile; a null ServiceProviderId means the user is not fixed to one
    /// provider.
    /// </summary>
    public class ProfileModel
    {
        /// <summary>
        /// The user identifier
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// The service provider this user is fixed to
        /// </summary>
        public Guid? ServiceProviderId { get; set; }

        /// <summary>
        /// The roles-at-root
        /// </summary>
        public List<RootRoles> AdminRoles { get; set; }

        /// <summary>
        /// The subscription where the user has access
        /// </summary>
        public List<SubscriptionAccessDetailedModel> Subscriptions { get; set; }

        /// <summary>
        /// The user's payment profile
        /// </summary>
        public PaymentProfile PaymentProfile { get; set; }
    }
}
