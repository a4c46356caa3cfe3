using Melsano.Spa.Engine.Configuration;

namespace Melsano.Spa.Engine.Services
{
	/// <summary>
	/// Provides the parsed <see cref="Theme"/> and CSS derived from it.
	/// </summary>
	public interface IThemeProvider
	{
		/// <summary>
		/// The parsed theme that GetThemeCss derives its CSS from.
		/// </summary>
		Theme Value { get; }

		/// <summary>Returns the inline CSS block, e.g., :root{--base-color:...;--bg-1:...;}</summary>
		string GetThemeCss();
	}
}
