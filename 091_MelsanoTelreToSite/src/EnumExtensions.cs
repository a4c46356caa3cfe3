using Melsano.Spa.Engine;
using System;

namespace Melsano.TelreTo.Site;

/// <summary>
/// Extension forms of the engine's EnumEncoding, as the site's entities and services call them
/// (value.GetCode(), code.GetValue&lt;T&gt;()).
/// </summary>
public static class EnumExtensions
{
	public static string GetCode<T>(this T value) where T : Enum => EnumEncoding.GetCode(value);

	public static T GetValue<T>(this string code) where T : Enum => EnumEncoding.GetValue<T>(code);
}
