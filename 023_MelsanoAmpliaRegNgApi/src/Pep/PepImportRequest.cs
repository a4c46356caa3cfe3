/*
 * Request to import PEP data from a stored file id.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Pep
{
	public class PepImportRequest
	{
		[Required]
		public Guid FileId { get; set; }
	}
}
