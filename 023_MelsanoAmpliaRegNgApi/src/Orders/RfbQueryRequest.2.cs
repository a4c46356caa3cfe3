using Melsano.DataAnnotations;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders
{
	/// <summary>
	/// Parameters for a RFB query
	/// </summary>
	public class RfbQueryRequest
	{
		/// <summary>
		/// Cpf
		/// </summary>
		[Required]
		[Cpf]
		public string Cpf { get; set; }

		/// <summary>
		/// Birth date
		/// </summary>
		[Required]
		[Attributes.BirthDate]
		public string BirthDate { get; set; }

		/// <summary>
		/// Cnpj
		/// </summary>
		[Cnpj]
		public string Cnpj { get; set; }
	}
}
