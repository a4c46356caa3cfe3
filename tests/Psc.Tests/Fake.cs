using System.Reflection;

namespace Psc.Tests;

/// <summary>
/// An interface whose calls go to one handler (for outside services such as Grant ID and Amplia).
/// </summary>
public class Fake<T> : DispatchProxy where T : class
{
    private Func<MethodInfo, object?[], object?> handler = null!;

    public static T Create(Func<MethodInfo, object?[], object?> handler)
    {
        var proxy = Create<T, Fake<T>>();
        ((Fake<T>)(object)proxy).handler = handler;
        return proxy;
    }

    protected override object? Invoke(MethodInfo? targetMethod, object?[]? args) => handler(targetMethod!, args!);
}
