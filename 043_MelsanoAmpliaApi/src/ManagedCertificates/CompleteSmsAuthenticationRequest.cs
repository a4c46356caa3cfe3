using Melsano.DataAnnotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Amplia.Api.ManagedCertificates
{
    /// <summary>
    /// Validation requires a Pin or a Puk; the session starts only after the SMS code has been
    /// confirmed.
    /// </summary>
    [AtLeastOneProperty(new string[] { nameof(Pin), nameof(Puk) })]
    public class CompleteSmsAuthenticationRequest
    {
        /// <summary>
        /// Obligatory when Puk is null.
        /// </summary>
        public string Pin { get; set; }

        /// <summary>
        /// Obligatory when Pin is null and Managed Certificate has PUK.
        /// </summary>
        public string Puk { get; set; }

        /// <summary>
        /// Time to live for the session. Defaults to 2 hours. If anything greater than that is sent,
        /// it will be limited to it.
        /// </summary>
        public TimeSpan? ProposedSessionLifetime { get; set; }
    }
}
