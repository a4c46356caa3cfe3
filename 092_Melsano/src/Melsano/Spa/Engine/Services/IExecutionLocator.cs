using Melsano.Spa.Engine.Configuration;

namespace Melsano.Spa.Engine.Services
{
	/// <summary>Allows one to discern the actual location of the running code (local, debug, unit-test, azure slot, etc.)</summary>
	public interface IExecutionLocator
	{
		/// <summary>Returns the current execution location.</summary>
		string GetCurrentLocation();
	}
}
