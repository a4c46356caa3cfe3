/*
 * Empty parameter type for Cabo Verde orders; it declares no fields.
 */
namespace Melsano.AmpliaRegNg.Api.Orders
{
	public class CaboVerdeOrderParameters
	{
	}
}
