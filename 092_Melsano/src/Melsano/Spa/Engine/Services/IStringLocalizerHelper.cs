using Microsoft.Extensions.Localization;
using System.Reflection;

namespace Melsano.Spa.Engine.Services
{
	/// <summary>
	/// Provides a way to load string localizers of different kind.
	/// </summary>
	public interface IStringLocalizerHelper
	{
		/// <summary>
		/// Gets a string localizer of the type specified. The localizer loads embedded localization files relative to given assembly or entry assembly of the applicaiton.
		/// </summary>
		IStringLocalizer GetStringLocalizer<T>(Assembly assembly = null);

		/// <summary>
		/// Gets a string localizer of the type specified. The localizer loads embedded localization files from given assembly and localization files overrides.<br/>
		/// </summary>
		EngineOverridableStringLocalizer GetOverridableStringLocalizer<T>();
	}
}
