namespace Melsano.Audit.Api
{
    /// <summary>
    /// Permission values numbered consecutively from 1 to 24. They pair view and manage rights for
    /// devices, organizations and inventories, and add finer view rights for keys, events, users
    /// and applications.
    /// </summary>
    public enum Permissions
    {
        Read = 1,
        Write = 2,
        ManageAgents = 3,
        HangfireAccess = 4,
        Lookup = 5,
        ViewChildRoles = 6,
        ContactWebhooks = 7,
        EditUsers = 8,
        ViewDevices = 9,
        ManageDevices = 10,
        ViewOrganizations = 11,
        ManageOrganizations = 12,
        ViewInventories = 13,
        ManageInventories = 14,
        ViewInventoryKeys = 15,
        ViewWorkstations = 16,
        ViewScans = 17,
        ViewAgentEvents = 18,
        ViewAgentActions = 19,
        ViewSubscriptionEvents = 20,
        ViewInvites = 21,
        ViewUsers = 22,
        ViewApplications = 23,
        /// <summary>
        /// A separate right for product keys, distinct from ViewScans.
        /// </summary>
        ViewProductKey = 24
    }
}
