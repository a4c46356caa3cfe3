using System;

namespace Melsano.AmpliaRegNg.Api.Orders
{
	/// <summary>
	/// Dados de um videoidentificação do pedido
	/// </summary>
	public class VideoIdentificationData
	{
		/// <summary>
		/// Informações sobre o status da detecção de vida
		/// </summary>
		public FaceLivenessStatusInfo FaceLivenessStatus { get; set; }

		/// <summary>
		/// Informações sobre o status de captura da identidade
		/// </summary>
		public IdCaptureStatusInfo IdCaptureStatus { get; set; }
		
		/// <summary>
		/// Informações sobre o status da gravação
		/// </summary>
		public RecordingStatusInfo RecordingStatus { get; set; }

		/// <summary>
		/// Campos de identidade
		/// </summary>
		public IdCaptureFieldsInfo IdCaptureFields { get; set; }
		
		/// <summary>
		/// Identificador único da sessão
		/// </summary>
		public Guid SessionId { get; set; }

		/// <summary>
		/// Indicador marcado pelo serviço que indica se o resultado foi aprovado ou reprovado
		/// </summary>
		public bool? Success { get; set; }
		
	}
}
