/*
 * Request pairing holder file references with a holder type; Required rejects nulls, though an
 * empty list still passes.
 */
using Melsano.Spa.Api;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders
{
	public class AddHolderFilesRequest
	{
		[Required]
		public List<HolderFileReferenceModel2> HolderFiles { get; set; }

		[Required]
		public HolderTypeReference HolderType { get; set; }
	}
}
