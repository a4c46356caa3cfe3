using System.ComponentModel.DataAnnotations;
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.Amplia.Api.Infrastructure;

namespace Melsano.AmpliaRegNg.Api.Orders
{
	/// <summary>
	/// Reason is mandatory and limited to 500 characters by the validation annotations.
	/// </summary>
	public class UnflagAutomaticSafSuspectRequest
	{
		/// <summary>
		/// Reason for retrying SAF validation or not
		/// </summary>
		[Required]
		[MaxLength(500)]
		public string Reason { get; set; }
	}
}
