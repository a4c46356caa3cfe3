/*
 * Lets a result supply its own console output as sections.
 */
namespace Melsano.PkiExpress.ConsoleOutput
{
	using System.Collections.Generic;

	internal interface IConsoleResult
	{
		/// <summary>
		/// Gives the sections to write for this result.
		/// </summary>
		System.Collections.Generic.IEnumerable<ConsoleOutputSection> GetConsoleOutput();
	}
}
