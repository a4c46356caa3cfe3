/*
 * Permission identifiers, 81 members numbered 1 (Read) to 81 (AllowForceApprove) purely by
 * declaration order, with no explicit value after Read.
 */
using System.Linq;

namespace Melsano.AmpliaRegNg.Api
{
    public enum Permissions
    {
        /// <summary>
        /// Read is 1, so 0 names no permission. The enum has no Flags attribute and the values are
        /// sequential rather than powers of two, so bitwise OR does not combine them: Write |
        /// ManageAgents is 2 | 3, which is 3, the same as ManageAgents alone.
        /// </summary>
        Read = 1,
        Write,
        ManageAgents,
        HangfireAccess,
        Lookup,
        ViewChildRoles,
        ContactWebhooks,
        EditUsers,
        ViewAgentEvents,
        ViewAgentActions,
        ViewSubscriptionEvents,
        ViewInvites,
        ViewUsers,
        ViewApplications,
        ValidateOrder,
        ConfirmOrder,
        ViewManagement,
        ViewOperation,
        ViewReports,
        EnrollDevice,
        AuthenticateDevice,
        ViewOrders,
        RevokeOrder,
        ManageDevice,
        ViewDevice,
        CreatePreApprovedOrder,
        NotifyVideoConferenceEvents,
        ViewRegistrationAgents,
        ManageRegistrationAgents,
        ViewCertificateType,
        ManageCertificateType,
        ViewCertificationAuthority,
        ManageCertificationAuthority,
        ViewRegistrationAuthority,
        ManageRegistrationAuthority,
        ViewServicePlace,
        ManageServicePlace,
        SendCertificateIssueInstructions,
        UnlockOrder,
        UnlinkConfirmation,
        ForceUnlinkConfirmation,
        GetProtectedIssueKeyOne,
        ManageOrder,
        ManageUsers,
        GetValidationProtectedIssueKeyOne,
        IssueCertificateWithoutCaptcha,
        ManageHolderType,
        EditOrderCustomerAccount,
        ViewCustomerAccount,
        ManageCustomerAccount,
        QuerySerproCnpjEnterprise,
        QueryRfb,
        ForceUnlinkValidation,
        UnlinkValidation,
        PerformBiometricsBioACQuery,
        NotifyPSBioEvents,
        EvaluateBiometrics,
        ViewSaf,
        ManageSaf,
        CheckBioEnrollment,
        ViewOrderStatusTransitions,
        CancelOrder,
        SuspectOrder,
        UnsuspectAutomaticSafOrder,
        ViewWebhookNotifications,
        ManageDailyReports,
        ViewDailyReports,
        NotifyDocumentValidationsEvents,
        EnrollBiometrics,
        AuthenticateBiometrics,
        ApproveBiometrics,
        UpdateRegistrationAgentCertificate,
        AuthenticateRegistrationAgentCertificate,
        ApproveCertificate,
        AllowCertificationAuthorityConfirmation,
        ViewCarReports,
        ViewOrdersReport,
        ViewSelfOrders,
        UnflagAlert,
        ViewAlerts,
        /// <summary>
        /// Appending after this member, which is 81, leaves existing values unchanged; inserting or
        /// removing a member earlier shifts each later one, so an integer already stored for
        /// ViewOrders, 22, could then name another permission.
        /// </summary>
        AllowForceApprove
    }
}
