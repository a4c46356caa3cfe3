namespace Melsano.AmpliaRegNg.Api.Orders
{
	/// <summary>
	/// Informações sobre o status da detecção de vida
	/// </summary>
	public class FaceLivenessStatusInfo
	{
		/// <summary>
		/// Identifica o fornecedor do serviço
		/// </summary>
		public string Provider { get; set; }

		/// <summary>
		/// Se a detecção de vida foi validada com sucesso
		/// </summary>
		public bool? Success { get; set; }

		/// <summary>
		/// Total de tentativas realizadas na coleta de prova de vida
		/// </summary>
		public int AttemptCount { get; set; }
	}
}
