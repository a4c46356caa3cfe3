using Melsano.AmpliaRegNg.Api.Users;
using System;

namespace Melsano.AmpliaRegNg.Api.Devices
{
    /// <summary>
    /// Device event model
    ///</summary>
    public class DeviceEventModel
    {
        /// <summary>
        /// User
        /// </summary>
        public UserDisplayModel User { get; set; }

        /// <summary>
        /// Reason
        /// </summary>
        public string Reason { get; set; }

        /// <summary>
        /// Event type
        /// </summary>
        public DeviceEventTypes Type { get; set; }

        /// <summary>
        /// Date of the event
        /// </summary>
        public DateTimeOffset Date { get; set; }
    }
}
