using Melsano.Spa.Api;

namespace Psc.Tests;

/// <summary>
/// The engine records its events in the site's event types by name: each engine event must have a
/// PSC event of that name, or recording it throws at run time.
/// </summary>
public class PscEventTypesTests
{
    [Fact]
    public void EveryEngineEventHasAPscEventOfItsName()
    {
        foreach (var engineEvent in Enum.GetValues<CommonEventTypes>())
            Assert.True(Enum.IsDefined(engineEvent.TransformEnum<CommonEventTypes, Melsano.Psc.Api.EventTypes>()), engineEvent.ToString());
    }
}
