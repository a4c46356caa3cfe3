using System;

namespace Melsano.TelreTo.Site.Classes.FaceTec.Api
{
    /// <summary>
    /// Tells the client which SDK action to run next.
    /// </summary>
    public class FaceTecV10NextSdkActionResponse
    {
        public FaceTecV10SdkActions NextAction { get; set; }
        /// <summary>
        /// Can be empty if the SDK action doesn't require a UI launch
        /// </summary>
        public Guid LaunchInfoId { get; set; }

        /// <summary>
        /// When true, the client should not expect further actions in this session.
        /// </summary>
        public bool SessionEnded { get; set; }
    }
}
