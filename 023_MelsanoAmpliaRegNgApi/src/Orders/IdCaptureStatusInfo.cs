namespace Melsano.AmpliaRegNg.Api.Orders
{
	/// <summary>
	/// Informações sobre o status de captura da identidade
	/// </summary>
	public class IdCaptureStatusInfo
	{

		/// <summary>
		/// Se a captura da identidade foi feita com sucesso
		/// </summary>
		public bool Success { get; set; }

		/// <summary>
		/// Se foi encontrado rosto compativel com o nivel mínimo
		/// </summary>
		public bool? MatchedFace { get; set; }

		/// <summary>
		/// Valor do peso de compatibilidade do rosto
		/// </summary>
		public int? MatchedFaceLevel { get; set; }
	}
}
