using Melsano.Spa.Engine;

namespace Melsano.Psc.Site;

public static class EnumExtensions
{
	/// <summary>
	/// The value's [Code] (its name when it has none), as EnumEncoding stores it.
	/// </summary>
	public static string GetCode<T>(this T value) where T : Enum
	{
		return EnumEncoding.GetCode(value);
	}
}
