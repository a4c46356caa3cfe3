/*
 * Lists audit event types. Each one carries a short code through the Code attribute, and the
 * code's prefix groups the subject, such as SUB for subscriptions or KEY for keys. The canonical
 * members, from SubscriptionCreated through KeyStorePartitionOtpClientDeleted, take implicit
 * values counting from 0. The names after them are aliases: each is assigned a canonical member
 * and repeats its code, so either name gives the same value and code.
 */
using Melsano.DataAnnotations;

namespace Melsano.Amplia.Api
{
    public enum EventTypes
    {
        /// <summary>
        /// Values come from position: SubscriptionCreated is 0, UserRegistered is 8 and
        /// KeySignInSuccessful is 48. Inserting or reordering a member before
        /// KeyStorePartitionOtpClientDeleted therefore shifts every later value, so new canonical
        /// members go after it.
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
        [Code("USR_LCK")] UserLocked,
        [Code("APP_LCK")] ApplicationLocked,
        [Code("USR_UNL")] UserUnlocked,
        [Code("APP_UNL")] ApplicationUnlocked,
        [Code("ORD_C")] OrderCreated,
        [Code("ORD_U")] OrderUpdated,
        [Code("ORD_D")] OrderDeleted,
        [Code("CER_I")] CertificateIssued,
        [Code("CER_R")] CertificateRevoked,
        [Code("CAC_I")] CACertificateIssued,
        [Code("CAC_R")] CACertificateRevoked,
        [Code("KEY_C")] KeyCreated,
        [Code("KEY_U")] KeyUpdated,
        [Code("KEY_P")] KeyParametersUpdated,
        [Code("KEY_D")] KeyDeleted,
        [Code("KEY_SIG")] KeyUsedForSignature,
        [Code("KEY_DEC")] KeyUsedForDecryption,
        [Code("KEY_ENC")] KeyUsedForEncryption,
        [Code("KEY_DECB")] KeyUsedForBatchDecryption,
        [Code("CA_C")] CACreated,
        [Code("CA_U")] CAUpdated,
        [Code("CA_D")] CADeleted,
        [Code("CA_A")] CAActivated,
        [Code("CA_DA")] CADeactivated,
        [Code("TEM_C")] TemplateCreated,
        [Code("TEM_U")] TemplateUpdated,
        [Code("TEM_D")] TemplateDeleted,
        [Code("CER_A")] CertificateApproved,
        [Code("OTP_D")] OtpClientDeleted,
        [Code("IDN_C")] IdnComputed,
        [Code("KSP_D")] KeyStorePartitionDeleted,
        [Code("KEY_PRG")] KeyPurged, 
        [Code("KSP_PRG")] KeyStorePartitionPurged,
        [Code("KEY_PA")] KeyPurgeApproved,
        [Code("KEY_SIF")] KeySignInFailed,
        [Code("KEY_SIS")] KeySignInSuccessful,
        // Names used by the site and the clients of other versions; aliases share the value of the name they repeat.
        [Code("KEY_IDN")] HashedCpfRequested,
        [Code("KEY_PRL")] KeyPurgLogged,
        [Code("KSP_OTD")] KeyStorePartitionOtpClientDeleted,
        /// <summary>
        /// CACertificateRevoked is 23. This alias and the ones below it reuse both the value and
        /// the code of their target.
        /// </summary>
        [Code("CAC_R")] CaRevoked = CACertificateRevoked,
        [Code("KEY_PRG")] KeyPurgeFinished = KeyPurged,
        [Code("KSP_PRG")] KeyStorePartitionPurgeFinished = KeyStorePartitionPurged,
        [Code("KEY_SIS")] ManagedCertificateLogin = KeySignInSuccessful,
        [Code("KEY_SIF")] ManagedCertificateLoginFailure = KeySignInFailed,
        // Names the engine's user, subscription, application, key and invite flows give the events above (007 CommonEventTypes).
        [Code("USR_R")] CreateUser = UserRegistered,
        [Code("SUB_C")] CreateSubscription = SubscriptionCreated,
        [Code("SUB_U")] UpdateSubscription = SubscriptionUpdated,
        [Code("APP_C")] CreateApplication = ApplicationCreated,
        [Code("APP_D")] AppDeleted = ApplicationDeleted,
        [Code("APK_C")] AppSecretCreated = ApplicationKeyCreated,
        [Code("APK_D")] AppSecretDeleted = ApplicationKeyDeleted,
        [Code("INV_U")] InviteModified = InviteUpdated,
        /// <summary>
        /// GrantRootAccess, RootGrantGranted and SubGrantGranted all map to
        /// SubscriptionAccessUpdated, which is 7 with code SUA_U.
        /// </summary>
        [Code("SUA_U")] GrantRootAccess = SubscriptionAccessUpdated,
        [Code("SUA_U")] RootGrantGranted = SubscriptionAccessUpdated,
        /// <summary>
        /// A member added after this one without an explicit value would count on from
        /// SubGrantGranted's 7 and take 8, the value of UserRegistered.
        /// </summary>
        [Code("SUA_U")] SubGrantGranted = SubscriptionAccessUpdated,
    }
}
