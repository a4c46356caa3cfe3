/*
 * Enumerates the event kinds stored in EventModel.Type. Each member is numbered explicitly, from 0
 * through 16, and each is tagged with a distinct short code through the Code attribute from
 * Melsano.DataAnnotations.
 */
using Melsano.DataAnnotations;

namespace Melsano.BStamper.Api
{
    /// <summary>
    /// Maps to the EventTypes entity in the DBC
    /// </summary>
    public enum EventTypes
    {
        /// <summary>
        /// Because every value is fixed explicitly, reordering the members keeps each stored number
        /// and its code pairing intact.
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
        /// <summary>
        /// These three transaction events run batch, single, signature (13, 14, 15).
        /// BlockchainTransactionTypes runs single, batch, signature (1, 2, 3). Converting between
        /// the two enums therefore needs an explicit match, not a fixed offset.
        /// </summary>
        [Code("BS_TX")]
        BatchStampTransaction = 13,
        [Code("S_TX")]
        SingleStampTransaction = 14,
        [Code("SS_TX")]
        SignatureStampTransaction = 15,
        [Code("S_CMP")]
        StampCompleted = 16
    }
}
