/*
 * Tracks a Telrivik session's state with distinct one-letter codes; Active, 0, is the default.
 */
using System.Runtime.CompilerServices;
using Melsano.DataAnnotations;
namespace Melsano.Signer.Api.Telrivik
{
	public enum TelrivikSessionStatus
	{
		[Code("A")]Active,
		[Code("C")]Completed,
		[Code("F")]Failed,
		[Code("X")]Cancelled,
	}
}
