using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api
{
    /// <summary>
    /// Order action types
    /// </summary>
    public enum OrderActionTypes
    {
        /// <summary>
        /// Pending
        /// </summary>
        Pending = 1,
        /// <summary>
        /// Approval
        /// </summary>
        Approval = 2,
        /// <summary>
        /// Decline
        /// </summary>
        Decline = 3
    }
}
