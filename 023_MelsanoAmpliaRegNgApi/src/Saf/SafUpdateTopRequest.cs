/*
 * Request body that sets an SAF occurrence's Top flag.
 */
#nullable enable
namespace Melsano.AmpliaRegNg.Api.Saf;

public class SafUpdateTopRequest
{
	public bool Top { get; set; }
}
