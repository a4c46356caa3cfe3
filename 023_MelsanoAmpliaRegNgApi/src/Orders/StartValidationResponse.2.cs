namespace Melsano.AmpliaRegNg.Api.Orders
{
	/// <summary>
	/// Response do inicio de validacao do pedido
	/// </summary>
	public class StartValidationResponse : FailableResponse<StartValidationFailures>
	{
		/// <summary>
		/// Identificador do pedido
		/// </summary>
		public string OrderNumber { get; set; }
	}
}
