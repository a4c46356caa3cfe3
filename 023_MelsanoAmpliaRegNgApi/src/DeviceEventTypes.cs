using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api
{
    /// <summary>
    /// Device event types
    /// </summary>
    public enum DeviceEventTypes
    {
        /// <summary>
        /// The device was created
        /// </summary>
        [Code("CRE")]
        Created = 1,

        /// <summary>
        /// The device was enabled
        /// </summary>
        [Code("ENA")]
        Enabled = 2,

        /// <summary>
        /// The device was disabled
        /// </summary>
        [Code("DIS")]
        Disabled = 3,

        /// <summary>
        /// The device was suspended
        /// </summary>
        [Code("SUS")]
        Suspended = 4,

        /// <summary>
        /// The device was canceled
        /// </summary>
        [Code("CC")]
        Canceled = 5,

        /// <summary>
        /// The device was approved
        /// </summary>
        [Code("APP")]
        Approved = 6,
    }
}
