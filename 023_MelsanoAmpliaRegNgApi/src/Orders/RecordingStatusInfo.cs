namespace Melsano.AmpliaRegNg.Api.Orders
{
	/// <summary>
	/// Informações sobre o status da gravação
	/// </summary>
	public class RecordingStatusInfo
	{
		/// <summary>
		/// Checksum (sha256) da mídia capturada
		/// </summary>
		public string Sha256 { get; set; }

		/// <summary>
		/// Duração da mídia capturada
		/// </summary>
		public double? DurationMs { get; set; }

		/// <summary>
		/// Informa se a validação da mídia capturada já foi processada
		/// </summary>
		public bool Processed { get; set; }

		/// <summary>
		/// Número de frames que foram analisados na mídia capturada
		/// </summary>
		public int? FramesAnalyzedCount { get; set; }

		/// <summary>
		/// Valor do nível de compatibilidade médio na análise dos frames da mídia capturada
		/// </summary>
		public double? FramesAverageMatchLevel { get; set; }

		/// <summary>
		/// Valor do nível de compatibilidade médio (normalizado) na análise dos frames da mídia capturada
		/// </summary>
		public double? FramesAverageNormalizedMatchLevel { get; set; }
	}
}
