using Melsano.Spa.Api;

namespace AmpliaRegNg.Tests;

/// <summary>
/// The engine records its events in the site's event types by name: each engine event must have an
/// AmpliaReg event of that name, or recording it throws at run time.
/// </summary>
public class EventTypesTests
{
    [Fact]
    public void EveryEngineEventHasAnAmpliaRegEventOfItsName()
    {
        foreach (var engineEvent in Enum.GetValues<CommonEventTypes>())
            Assert.True(Enum.IsDefined(engineEvent.TransformEnum<CommonEventTypes, Melsano.AmpliaRegNg.Api.EventTypes>()), engineEvent.ToString());
    }
}
