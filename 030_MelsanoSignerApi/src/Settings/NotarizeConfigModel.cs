using System.Collections.Generic;

namespace Melsano.Signer.Api.Settings
{
    /// <summary>
    /// Nothing here links the two members, so Notaries may be null or empty even while Enabled is
    /// true.
    /// </summary>
    public class NotarizeConfigModel
    {
        /// <summary>
        /// Defines if notarize integration is enabled.
        /// </summary>
        public bool Enabled { get; set; }
        /// <summary>
        /// Defines the notaries available for notarizing documents.
        /// </summary>
        public List<NotaryConfigModel> Notaries { get; set; }
    }
}
