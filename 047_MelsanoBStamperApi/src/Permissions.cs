namespace Melsano.BStamper.Api
{
    /// <summary>
    /// Maps to the Permissions entity in the DBC
    /// </summary>
    public enum Permissions
    {
        /// <summary>
        /// Values mirror stored rows; keep the numbers fixed.
        /// </summary>
        Read = 1,
        Write = 2,
        ManageAgents = 3,
        HangfireAccess = 4
    }
}
