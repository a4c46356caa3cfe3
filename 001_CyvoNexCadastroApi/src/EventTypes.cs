/*
 * Lists event kinds, each tagged with a code made of an entity prefix, an underscore and a suffix
 * letter.
 */
using Melsano.DataAnnotations;

namespace CyvoNex.Cadastro.Api
{
    public enum EventTypes
    {
        /// <summary>
        /// No member has an explicit value, so numbering starts at 0. SubscriptionCreated is 0,
        /// CartorioCreated is 13 and EmpresaUpdated is 16, and inserting anywhere but the end
        /// shifts every later number.
        /// </summary>
        [Code("SUB_C")] SubscriptionCreated,
        [Code("SUB_U")] SubscriptionUpdated,
        [Code("SUB_D")] SubscriptionDeleted,
        [Code("APK_C")] ApplicationKeyCreated,
        [Code("APK_D")] ApplicationKeyDeleted,
        [Code("APP_C")] ApplicationCreated,
        [Code("APP_D")] ApplicationDeleted,
        [Code("SUA_U")] SubscriptionAccessUpdated,
        [Code("USR_R")] UserRegistered,
        [Code("INV_C")] InviteCreated,
        [Code("INV_U")] InviteUpdated,
        [Code("INV_D")] InviteDeleted,
        [Code("INV_F")] InviteFulfilled,
        [Code("CAR_C")] CartorioCreated,
        [Code("CAR_U")] CartorioUpdated,
        [Code("EMP_C")] EmpresaCreated,
        [Code("EMP_U")] EmpresaUpdated,
    }
}
