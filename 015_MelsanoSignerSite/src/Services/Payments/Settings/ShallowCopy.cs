using System.Linq.Expressions;
using System.Reflection;

namespace Melsano.Signer.Site.Services.Payments.Settings;

/// <summary>
/// Shallow copy of a settings class through a compiled expression: every readable, writable,
/// non-indexed public property copied by reference into a fresh instance. The compiled delegate
/// is built once per type.
/// </summary>
public static class ShallowCopy<T> where T : class, new()
{
    /// <summary>
    /// Read-only and indexed properties are skipped, so they keep whatever the parameterless
    /// constructor sets.
    /// </summary>
    public static readonly IReadOnlyList<PropertyInfo> CopiedProperties = [.. typeof(T).GetProperties().Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0)];

    /// <summary>
    /// Built once per closed generic type, on first use.
    /// </summary>
    static readonly Func<T, T> copy = compile();

    public static T Of(T source) => copy(source);

    static Func<T, T> compile()
    {
        ParameterExpression source = Expression.Parameter(typeof(T), "source");

        var assignments = CopiedProperties.Select(p => Expression.Bind(p, Expression.Property(source, p)));

        // Equivalent to new T { P1 = source.P1, … }. A null source throws NullReferenceException.
        return Expression.Lambda<Func<T, T>>(Expression.MemberInit(Expression.New(typeof(T)), assignments), source).Compile();
    }
}
