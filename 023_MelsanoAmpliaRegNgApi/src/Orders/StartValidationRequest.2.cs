namespace Melsano.AmpliaRegNg.Api.Orders
{
	/// <summary>
	/// Dados da requisicao para inicio de validacao do pedido
	/// </summary>
	public class StartValidationRequest
	{
	}
}
