namespace Melsano.AmpliaRegNg.Api.Subscriptions
{
    /// <summary>
    /// Flags describing the actions allowed on an entity; each flag stands alone.
    /// </summary>
    public class SubscriptionActionPermissions
    {
        /// <summary>
        /// Indicates whether the entity can be enabled.
        /// </summary>
        public bool Enable { get; set; }

        /// <summary>
        /// Indicates whether the entity can be disabled.
        /// </summary>
        public bool Disable { get; set; }

        /// <summary>
        /// Indicates whether the entity can be suspended.
        /// </summary>
        public bool Suspend { get; set; }

        /// <summary>
        /// Indicates whether the entity's accreditation can be approved.
        /// </summary>
        public bool ApproveAccreditation { get; set; }

        /// <summary>
        /// Indicates whether the entity's accreditation can be cancelled.
        /// </summary>
        public bool CancelAccreditation { get; set; }

        /// <summary>
        /// Indicates whether the entity can be updated.
        /// </summary>
        public bool Update { get; set; }
    }
}
