using System;

namespace Melsano.AmpliaRegNg.Api.Subscriptions
{
    /// <summary>
    /// Short view of a subscription used in lists.
    /// </summary>
    public class SubscriptionSummary
    {
        /// <summary>
        /// The responsability's identifier.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// The responsability's name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The responsability's city.
        /// </summary>
        public string City { get; set; }

        /// <summary>
        /// The responsability's state.
        /// </summary>
        public string State { get; set; }

        /// <summary>
        /// Unlike the filter in the search params, this is never null.
        /// </summary>
        public DateTimeOffset CreationDate { get; set; }

        /// <summary>
        /// The responsability's status.
        /// </summary>
        /// <example>Enabled</example>
        public SubscriptionStatus Status { get; set; }

        /// <summary>
        /// Possible actions over entity.
        /// </summary>
        public SubscriptionActionPermissions Permissions { get; set; }
    }
}
