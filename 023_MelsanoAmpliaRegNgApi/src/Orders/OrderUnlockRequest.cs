using Melsano.DataAnnotations;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders
{
	/// <summary>
	/// Parameters for order unlocking
	/// </summary>
	public class OrderUnlockRequest
	{
		/// <summary>
		/// Reason for unlocking
		/// </summary>
		[RequiredNonDefault]
		public OrderUnlockReasons Reason { get; set; }

		/// <summary>
		/// Detailed description
		/// </summary>
		[Required]
		public string Description { get; set; }
	}
}
