/*
 * Request listing PEP names for a CPF; the CPF only has to be present.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Pep
{
	public class ListPepNamesByCpfRequest
	{
		[Required]
		public string Cpf { get; set; }
	}
}
