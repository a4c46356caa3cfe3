/*
 * Timestamp protocols TSP and PDA, each tagged with a matching Code string.
 */
using Melsano.DataAnnotations;
namespace Melsano.TelreTo.Api
{
	public enum TimestampProtocols
	{
		[Code("TSP")]
		TSP = 0,
		[Code("PDA")]
		PDA = 1,
	}
}
