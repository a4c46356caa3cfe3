/*
 * Biometric transaction input: biometrics data, which must not be null, plus an optional state
 * string.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.NorletraPSBio
{
    public class AppTransctionRequest
    {
        [Required]
        public BiometricsData Biometrics { get; set; }
        public string State { get; set; }
    }
}
