/*
 * Empty parameter type for Paraguay orders; it declares no fields.
 */
namespace Melsano.AmpliaRegNg.Api.Orders
{
	public class ParaguayOrderParameters
	{
	}
}
