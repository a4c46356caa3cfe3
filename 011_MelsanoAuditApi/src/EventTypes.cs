using Melsano.DataAnnotations;

namespace Melsano.Audit.Api
{
    /// <summary>
    /// Audit event kinds, numbered consecutively from 0 to 26, each with a string code built from
    /// an entity prefix and an action suffix. Unlike DeviceTypes, numbering starts at 0, so a
    /// default EventTypes value reads as SubscriptionCreated.
    /// </summary>
    public enum EventTypes
    {
        /// <summary>
        /// The suffixes C, U and D mark create, update and delete, while R, F, LCK and UNL mark
        /// register, fulfil, lock and unlock.
        /// </summary>
        [Code("SUB_C")]
        SubscriptionCreated = 0,
        [Code("SUB_U")]
        SubscriptionUpdated = 1,
        [Code("SUB_D")]
        SubscriptionDeleted = 2,
        [Code("APK_C")]
        ApplicationKeyCreated = 3,
        [Code("APK_D")]
        ApplicationKeyDeleted = 4,
        [Code("APP_C")]
        ApplicationCreated = 5,
        [Code("APP_D")]
        ApplicationDeleted = 6,
        [Code("SUA_U")]
        SubscriptionAccessUpdated = 7,
        [Code("USR_R")]
        UserRegistered = 8,
        [Code("INV_C")]
        InviteCreated = 9,
        [Code("INV_U")]
        InviteUpdated = 10,
        [Code("INV_D")]
        InviteDeleted = 11,
        [Code("INV_F")]
        InviteFulfilled = 12,
        [Code("USR_LCK")]
        UserLocked = 13,
        [Code("APP_LCK")]
        ApplicationLocked = 14,
        [Code("USR_UNL")]
        UserUnlocked = 15,
        [Code("APP_UNL")]
        ApplicationUnlocked = 16,
        /// <summary>
        /// From here on the events cover this API's own entities, and their prefixes match the
        /// EntityTypes codes DVC, ORG, IVT and WRK.
        /// </summary>
        [Code("DVC_C")]
        DeviceCreated = 17,
        [Code("DVC_U")]
        DeviceUpdated = 18,
        [Code("ORG_C")]
        OrganizationCreated = 19,
        [Code("ORG_U")]
        OrganizationUpdated = 20,
        [Code("IVT_C")]
        InventoryCreated = 21,
        [Code("IVT_U")]
        InventoryUpdated = 22,
        [Code("IVT_KEYR")]
        InventoryKeyRetrieved = 23,
        [Code("WRK_C")]
        WorkstationCreated = 24,
        [Code("WRK_SCND")]
        WorkstationScanned = 25,
        /// <summary>
        /// Uses the workstation prefix, even though the member name mentions only the product key.
        /// </summary>
        [Code("WRK_PKR")]
        ProductKeyRetrieved = 26
    }
}
