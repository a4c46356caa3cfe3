using System;

namespace Melsano.AmpliaRegNg.Api.Orders
{
	/// <summary>
	/// Campos da identidade
	/// </summary>
	public class IdCaptureFieldsInfo
	{
		/// <summary>
		/// País do Documento
		/// </summary>
		public string DocumentCountry { get; set; }

		/// <summary>
		/// Tipo de documento
		/// </summary>
		public string DocumentType { get; set; }

		/// <summary>
		/// Nome completo
		/// </summary>
		public string FullName { get; set; }

		/// <summary>
		/// Primeiros nomes
		/// </summary>
		public string FirstName { get; set; }

		/// <summary>
		/// Sobrenomes
		/// </summary>
		public string LastName { get; set; }

		/// <summary>
		/// CPF
		/// </summary>
		public string Cpf { get; set; }

		/// <summary>
		/// Data de nascimento
		/// </summary>
		public DateTimeOffset? DateOfBirth { get; set; }

		/// <summary>
		/// Data de emissão
		/// </summary>
		public DateTimeOffset? DateOfIssue { get; set; }

		/// <summary>
		/// Data de vencimento
		/// </summary>
		public DateTimeOffset? DateOfExpiration { get; set; }
	}
}
