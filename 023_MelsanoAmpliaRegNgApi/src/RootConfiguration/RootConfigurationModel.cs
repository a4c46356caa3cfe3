/*
 * Returns the configured liveness type for the presential, videoconference and pre-validation
 * flows, each of them nullable.
 */
#nullable enable
namespace Melsano.AmpliaRegNg.Api.RootConfiguration;

public class RootConfigurationModel
{
    public LivenessTypes? PresentialLivenessType { get; set; }
    public LivenessTypes? VideoconferenceLivenessType { get; set; }
    public LivenessTypes? PreValidationLivenessType { get; set; }
}
