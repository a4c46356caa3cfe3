/*
 * Signature kinds coded P, C and X; Unknown is the zero default and has no code.
 */
using Melsano.DataAnnotations;
namespace Melsano.TelreTo.Api
{
	public enum SignaturePolicyTypes
	{
		Unknown = 0,
		[Code("P")]
		Pades = 1,
		[Code("C")]
		Cades = 2,
		[Code("X")]
		Xml = 3,
	}
}
