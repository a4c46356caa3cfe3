using Melsano.Spa.Api;

namespace Melsano.Spa.Engine.Services
{
	/// <summary>
	/// Provides means to gather info about the system.
	/// </summary>
	public interface ISystemInfoProvider
	{
		/// <summary>
		/// Gets a <see cref="SystemInfo"/> that describes the system briefly.
		/// </summary>
		SystemInfo GetSystemInfo();
	}
}
