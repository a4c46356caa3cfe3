using Melsano.DataAnnotations;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Amplia.Api.ManagedCertificates
{
    /// <summary>
    /// Validation requires at least one of OldPin or OldPuk to prove the caller's identity.
    /// </summary>
    [AtLeastOneProperty(new string[] { nameof(OldPin), nameof(OldPuk) })]
    public class ChangeManagedCertificatePinPukRequest
    {
        // Either the current PIN or the current PUK authorizes the change.
        public string OldPin { get; set; }

        public string OldPuk { get; set; }

        // NewPin is always required, even when only the PUK is being changed.
        [Required]
        public string NewPin { get; set; }

        // When omitted, the service may generate a PUK and return it in GeneratedPuk.
        public string NewPuk { get; set; }
    }

    /// <summary>
    /// Holds the generated PUK; it is null when the caller supplied NewPuk.
    /// </summary>
    public class ChangeManagedCertificatePinPukResponse
    {
        /// <summary>
        /// The automatically generated PUK. It will be returned when client asks Amplia to generate a new PUK while calling the ChangeManagedCertificatePinPuk
        /// new wizard. 
        /// </summary>
        public string GeneratedPuk { get; set; }
    }
}
