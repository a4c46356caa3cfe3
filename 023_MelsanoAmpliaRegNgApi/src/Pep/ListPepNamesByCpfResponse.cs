/*
 * Response holding the PEP name list for the requested CPF.
 */
using Melsano.DataAnnotations;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Pep
{
	public class ListPepNamesByCpfResponse
	{
		[Required]
		public List<string> Names { get; set; }
	}
}
