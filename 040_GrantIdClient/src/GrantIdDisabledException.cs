using System;

namespace Grant.Id.Client
{
    /// <summary>
    /// Thrown by every member of the Disabled* services when GrantIdOptions.Enabled is false.
    /// </summary>
    public class GrantIdDisabledException : Exception
    {
        public GrantIdDisabledException() : base("Grant ID is disabled")
        {
        }
    }
}
