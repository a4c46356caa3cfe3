using System;
using Melsano.Spa.Api;

namespace Melsano.AmpliaRegNg.Api.Orders
{
	/// <summary>
	/// Resumo de uma videoidentificação
	/// </summary>
	public class VideoIdentificationModel
	{
		/// <summary>
		/// Arquivo do registro da videoidentificação
		/// </summary>
		public FileModel File { get; set; }

		/// <summary>
		/// Relatório da videoidentificação
		/// </summary>
		public FileModel Report { get; set; }

		/// <summary>
		/// Identificador da sessão
		/// </summary>
		public Guid SessionId { get; set; }
		
		/// <summary>
		/// Indica se a videoidentificação possui dados
		/// </summary>
		public bool HasData { get; set; }
	}
}
