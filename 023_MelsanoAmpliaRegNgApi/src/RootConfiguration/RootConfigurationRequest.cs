/*
 * Request carrying the same three nullable liveness types that RootConfigurationModel returns.
 */
#nullable enable
namespace Melsano.AmpliaRegNg.Api.RootConfiguration;

public class RootConfigurationRequest
{
    public LivenessTypes? PresentialLivenessType { get; set; }
    public LivenessTypes? VideoconferenceLivenessType { get; set; }
    public LivenessTypes? PreValidationLivenessType { get; set; }
}
