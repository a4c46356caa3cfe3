/*
 * Names the events the API records and pairs each member with a short code through the Code
 * attribute. No member has an explicit number, so the values count up from zero in declaration
 * order.
 */
using Melsano.DataAnnotations;

namespace Melsano.Spa.Api
{
    public enum CommonEventTypes
    {
        /// <summary>
        /// SubscriptionCreated is 0, so it is also the value of an unset field of this type.
        /// </summary>
        [Code("SUB_C")]
        SubscriptionCreated,

        [Code("SUB_U")]
        SubscriptionUpdated,

        [Code("SUB_D")]
        SubscriptionDeleted,

        [Code("APK_C")]
        ApplicationKeyCreated,

        [Code("APK_D")]
        ApplicationKeyDeleted,

        [Code("APP_C")]
        ApplicationCreated,

        /// <summary>
        /// Kept apart from AppDeleted below: it has a different value (6 against 17) and a
        /// different code (APP_D against APP_DEL).
        /// </summary>
        [Code("APP_D")]
        ApplicationDeleted,

        [Code("SUA_U")]
        SubscriptionAccessUpdated,

        [Code("USR_R")]
        UserRegistered,

        [Code("INV_C")]
        InviteCreated,

        [Code("INV_U")]
        InviteUpdated,

        [Code("INV_D")]
        InviteDeleted,

        [Code("INV_F")]
        InviteFulfilled,

        [Code("USR_LCK")]
        UserLocked,

        [Code("APP_LCK")]
        ApplicationLocked,

        [Code("USR_UNL")]
        UserUnlocked,

        /// <summary>
        /// ApplicationUnlocked is 16, so AppDeleted below is 17.
        /// </summary>
        [Code("APP_UNL")]
        ApplicationUnlocked,

        // Members the engine uses, added after the first ones so stored values stay as they were (codes fit
        // the 8-character Events.TypeCode column).
        [Code("APP_DEL")]
        AppDeleted,

        [Code("APP_SC")]
        AppSecretCreated,

        [Code("APP_SD")]
        AppSecretDeleted,

        [Code("APP_CRE")]
        CreateApplication,

        [Code("SUB_CRE")]
        CreateSubscription,

        [Code("USR_CRE")]
        CreateUser,

        /// <summary>
        /// ROOT_GRA is eight characters, the longest code here.
        /// </summary>
        [Code("ROOT_GRA")]
        GrantRootAccess,

        [Code("INV_MOD")]
        InviteModified,

        [Code("ROOT_GG")]
        RootGrantGranted,

        [Code("SUB_GG")]
        SubGrantGranted,

        [Code("SUB_UPD")]
        UpdateSubscription,
    }
}
