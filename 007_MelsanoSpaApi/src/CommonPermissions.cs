namespace Melsano.Spa.Api
{
    /// <summary>
    /// Read is 1 and the rest are implicit, so reordering changes the stored permission values.
    /// </summary>
    public enum CommonPermissions
    {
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

        // Engine permissions added after the first fourteen, so the stored values above stay as they were.
        ViewAccess,

        ManageSubscription,

        Edit,

        ManageMembers,

        View,

        Add,

        Update,

        FrameworkReadUsers,

        AccessParentIntegration,

        ViewAgentActivity,

        ManageInvites,

        Administer,

        ViewWorkspaceAdministration,

        ViewMembers,
    }
}
