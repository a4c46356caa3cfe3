using System.Collections.Generic;
using System.Threading.Tasks;

namespace Melsano.Spa.Engine.Commands
{
	/// <summary>
	/// Exposes method to run the command.
	/// </summary>
	public interface ICommand
	{
		/// <summary>
		/// Runs the command with given arguments.
		/// </summary>
		Task RunAsync(List<string> args);
	}
}
