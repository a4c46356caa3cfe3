using System.Reflection;
using Melsano.Spa.Api;

namespace Psc.Tests;

/// <summary>
/// The engine records its events in the site's event types by name: each engine event must have a
/// PSC event of that name, or recording it throws at run time. Its error codes, permissions and entity
/// types convert by name too.
/// </summary>
public class PscEventTypesTests
{
    [Fact]
    public void EveryEngineEventHasAPscEventOfItsName()
    {
        foreach (var engineEvent in Enum.GetValues<CommonEventTypes>())
            Assert.True(Enum.IsDefined(engineEvent.TransformEnum<CommonEventTypes, Melsano.Psc.Api.EventTypes>()), engineEvent.ToString());
    }

    private static void namesConvert<TEngine, TPsc>() where TEngine : struct, Enum where TPsc : struct, Enum
    {
        foreach (var name in Enum.GetNames<TEngine>())
            Assert.True(Enum.IsDefined(typeof(TPsc), name), $"{typeof(TPsc).Name}.{name}");
    }

    // A value goes out (error codes) and names its policy (permissions) under its first name: an engine name that
    // is an alias never replaces the site's.
    private static void firstNamesStay<TPsc>() where TPsc : struct, Enum
    {
        foreach (var named in typeof(TPsc).GetFields(BindingFlags.Public | BindingFlags.Static).GroupBy(f => f.GetValue(null)))
            Assert.Equal(named.First().Name, named.Key!.ToString());
    }

    [Fact]
    public void EveryEngineErrorAndEntityNameIsAPscMemberAndTheSiteNamesStay()
    {
        namesConvert<CommonErrorCodes, Melsano.Psc.Api.ErrorCodes>();
        namesConvert<CommonEntityTypes, Melsano.Psc.Api.EntityTypes>();
        firstNamesStay<Melsano.Psc.Api.ErrorCodes>();
        firstNamesStay<Melsano.Psc.Api.Permissions>();
    }
}
