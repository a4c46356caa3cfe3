/*
 * Request with a CPF, required and checked by the Cpf attribute.
 */
using Melsano.DataAnnotations;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders
{
	public class CheckBioEnrollmentRequest
	{
		[Required]
		[Cpf]
		public string Cpf { get; set; }
	}
}
