#region Imports
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
#endregion

namespace Melsano.Spa.Engine.Configuration
{
    /// <summary>
    /// Configuration de SMS
    /// </summary>
    public class SmsConfig
    {
        /// <summary>
        /// Sender number or name placed on each outgoing text message.
        /// </summary>
        public string MessageFrom { get; set; }
        /// <summary>
        /// URL for Twilio API
        /// </summary>
        public string TwilioUrl { get; set; }
        /// <summary>
        /// Basic credential (Base64 of Twilio Account SID + ':' + Twilio Auth Token) encoded
        /// </summary>
        public string TwilioBasicCredential { get; set; }
        /// <summary>
        /// Sending enabled or disabled
        /// </summary>
        public bool Enabled { get; set; }
    }
}
