namespace Melsano.AmpliaRegNg.Api
{
    /// <summary>
    /// The possible roles for a user
    /// </summary>
    public enum Roles
    {
        /// <summary>
        /// For Coordinator
        /// </summary>
        Coordinator = 1,
        /// <summary>
        /// For Validation Agent
        /// </summary>
        ValidationAgent = 2,
        /// <summary>
        /// For Confirmation Agent
        /// </summary>
        ConfirmationAgent = 3,
        /// <summary>
        /// For Supervisor
        /// </summary>
        Supervisor = 4,
        /// <summary>
        /// For Electronic Registration Authorities
        /// </summary>
        ElectronicRegistrationAuthority = 5,
        /// <summary>
        /// For auditor
        /// </summary>
        Auditor = 6,
        /// <summary>
        /// For sale app identify
        /// </summary>
        SaleApp = 7,
        /// <summary>
        /// For PKI Brasil daily report (INITIAL)
        /// </summary>
        PkiBrazilDailyReportSender = 8,
        /// <summary>
        /// For support roles, HelpDesk application
        /// </summary>
        Support = 9,
        /// <summary>
        /// For persons that provide identification on behalf of holders.
        /// </summary>
        PreVideoIdentificationApp = 10,
        /// <summary>
        /// For Pending/Disabled/Suspended/Canceled Registration Agents
        /// </summary>
        PendingRegistrationAgent = 11,
        // Members the site (006) uses. A registration agent's confirmation and validation flags give
        // AgentLegalRepresentative and AgentValidator, and its confirmation/validation checks read
        // ConfirmationAgent and ValidationAgent: the same roles under two names.
        AgentLegalRepresentative = ConfirmationAgent,
        AgentPendingRegulatoryApproval = 13,
        AgentValidator = ValidationAgent,
        RAAgent = 15,
        ToFlags = 16,
        Administrator = 17,
        GeneralManager = 18,
    }
}
