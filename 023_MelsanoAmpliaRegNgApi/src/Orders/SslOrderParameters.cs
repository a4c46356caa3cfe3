namespace Melsano.AmpliaRegNg.Api.Orders
{
	/// <summary>
	/// Parametros de um pedido SSL
	/// </summary>
	public class SslOrderParameters
	{
	}
}
