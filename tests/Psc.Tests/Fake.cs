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

/// <summary>
/// Amplia's client builds its results from Amplia's responses itself (internal constructors).
/// </summary>
public static class AmpliaAnswer
{
    public static T Of<T>(params object?[] response)
        => (T)Activator.CreateInstance(typeof(T), BindingFlags.NonPublic | BindingFlags.Instance, null, response, null)!;
}
