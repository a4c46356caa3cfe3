using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Entities;

namespace AmpliaRegNg.Tests;

/// <summary>
/// The order stores its completed validation steps as bits of an int: a step must read back as
/// itself, not as another step sharing its bit.
/// </summary>
public class OrderStepsTests
{
    [Fact]
    public void ACompletedPsBioStepReadsBackAsItselfFromTheStoredFlags()
    {
        var stored = new BrazilOrder { CompletedValidationSteps = [OrderValidationSteps.NorletraPSBio] }.CompletedValidationStepsFlags;
        Assert.Equal([OrderValidationSteps.NorletraPSBio], new BrazilOrder { CompletedValidationStepsFlags = stored }.CompletedValidationSteps);
    }
}
