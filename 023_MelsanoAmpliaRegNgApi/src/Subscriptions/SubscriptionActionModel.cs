using System;
using Melsano.AmpliaRegNg.Api.Users;

namespace Melsano.AmpliaRegNg.Api.Subscriptions
{
    /// <summary>
    /// Subscription action model
    /// </summary>
    public class SubscriptionActionModel
    {
        /// <summary>
        /// User display details
        /// </summary>
        public UserDisplayModel User { get; set; }

        /// <summary>
        /// Action reason
        /// </summary>
        public string Reason { get; set; }

        /// <summary>
        /// Action type
        /// </summary>
        public SubscriptionActionTypes Type { get; set; }

        /// <summary>
        /// Action date
        /// </summary>
        public DateTimeOffset Date { get; set; }
    }
}
